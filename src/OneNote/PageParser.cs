/*
 * Turns one page's XML into a PageContent: page attributes first, then the TagDef list, then each
 * top-level Outline with all its paragraphs flattened into TextBlocks in document order. Tag
 * definitions are read before the outlines because each paragraph's tag looks up its name by index
 * in the list already built.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using OneNoteGardeBex.OneNote.Models;

namespace OneNoteGardeBex.OneNote
{
    /// <summary>Reads OneNote 2013 page XML into the PageContent model.</summary>
    public static class PageParser
    {
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";
        private static readonly Regex TagRegex = new Regex("<[^>]*>", RegexOptions.Compiled);

        public static PageContent Parse(string pageXml)
        {
            var root = XDocument.Parse(pageXml).Root;
            // The title comes from the page's name attribute, falling back to the text of the
            // first T in the Title element; a missing date becomes DateTime.MinValue.
            var page = new PageContent
            {
                PageId = (string)root.Attribute("ID") ?? string.Empty,
                Title = (string)root.Attribute("name")
                    ?? StripHtml(root.Element(OneNs + "Title")?.Descendants(OneNs + "T").FirstOrDefault()?.Value),
                DateCreated = ParseDate((string)root.Attribute("dateTime")),
                DateModified = ParseDate((string)root.Attribute("lastModifiedTime"))
            };
            foreach (var def in root.Elements(OneNs + "TagDef"))
            {
                page.TagDefs.Add(new TagDef
                {
                    Index = (int?)def.Attribute("index") ?? -1,
                    Name = (string)def.Attribute("name"),
                    Type = (int?)def.Attribute("type") ?? 0,
                    Symbol = (int?)def.Attribute("symbol") ?? 0
                });
            }
            foreach (var outline in root.Elements(OneNs + "Outline"))
            {
                var content = new OutlineContent { OutlineId = (string)outline.Attribute("objectID") };
                // Descendants reaches paragraphs at every nesting depth; a paragraph with no T
                // child adds no block.
                foreach (var oe in outline.Descendants(OneNs + "OE"))
                {
                    var t = oe.Element(OneNs + "T");
                    if (t == null) continue;
                    // For IndentLevel, an OE in the outline's own OEChildren has one such ancestor
                    // and gets 0, and one nested a level deeper gets 1.
                    var block = new TextBlock
                    {
                        ElementId = (string)oe.Attribute("objectID"),
                        RawHtml = t.Value,
                        Text = StripHtml(t.Value),
                        // Each OEChildren between the outline and the paragraph is one indent step.
                        IndentLevel = oe.Ancestors(OneNs + "OEChildren").Count() - 1
                    };
                    var tag = oe.Element(OneNs + "Tag");
                    if (tag != null)
                    {
                        // TagName stays null when no TagDef has the same index; completed counts
                        // only when the attribute reads true in any letter case.
                        int index = (int?)tag.Attribute("index") ?? -1;
                        block.Tag = new TagInfo
                        {
                            Index = index,
                            Completed = string.Equals((string)tag.Attribute("completed"), "true", StringComparison.OrdinalIgnoreCase),
                            TagName = page.TagDefs.FirstOrDefault(d => d.Index == index)?.Name
                        };
                    }
                    content.TextBlocks.Add(block);
                }
                page.Outlines.Add(content);
            }
            return page;
        }

        /// <summary>The visible text of a OneNote HTML fragment: tags removed, entities decoded.</summary>
        public static string StripHtml(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            // Tags are removed before entities are decoded, so an encoded bracket survives as
            // text: <span>a &lt; b</span> becomes a < b.
            return WebUtility.HtmlDecode(TagRegex.Replace(html, string.Empty));
        }

        private static DateTime ParseDate(string value)
        {
            DateTime date;
            // RoundtripKind keeps the UTC or offset marker of the timestamp in the resulting Kind;
            // null or unparseable text gives MinValue.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date)
                ? date : DateTime.MinValue;
        }
    }
}

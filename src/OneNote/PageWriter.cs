/*
 * Appends text to a page as a new outline placed below the existing ones. It reads the page's
 * basic XML, finds the lowest outline edge, adds the outline and sends the whole page back through
 * UpdatePage.
 */
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;

namespace OneNoteGardeBex.OneNote
{
    /// <summary>Adds content to a page and writes the page back.</summary>
    public class PageWriter
    {
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";

        /// <summary>Adds an outline below the page's content, one paragraph per line of the text.</summary>
        public void AppendOutline(string pageId, string text)
        {
            var provider = new OneNoteProvider();
            var doc = XDocument.Parse(provider.GetPageXml(pageId, PageInfo.piBasic));
            var root = doc.Root;
            // The lowest edge is the largest y plus height; missing values count as 0, and a page
            // without outlines uses 100. An outline at y 50 with height 120 gives 170, so the new
            // one goes at y 210.
            double bottom = root.Elements(OneNs + "Outline")
                .Select(o => ParseDouble(o.Element(OneNs + "Position")?.Attribute("y")?.Value)
                           + ParseDouble(o.Element(OneNs + "Size")?.Attribute("height")?.Value))
                .DefaultIfEmpty(100).Max();
            var children = new XElement(OneNs + "OEChildren");
            // Line breaks are normalised first, so each CRLF or LF starts a new paragraph, and
            // empty text still gives one empty paragraph; each line is HTML-encoded so its
            // characters stay literal text.
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
                children.Add(new XElement(OneNs + "OE", new XElement(OneNs + "T", new XCData(WebUtility.HtmlEncode(line)))));
            root.Add(new XElement(OneNs + "Outline",
                new XElement(OneNs + "Position", new XAttribute("x", "36"),
                    new XAttribute("y", (bottom + 40).ToString("0.###", CultureInfo.InvariantCulture))),
                children));
            provider.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
        }

        private static double ParseDouble(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }
}

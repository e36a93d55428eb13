/*
 * Builds fresh copies of OneNote hierarchy containers whose Section children are reordered,
 * renumbered or recoloured, and lists every section with its group path. Each transforming method
 * starts from CreateContainer and walks the direct children once. It rebuilds sections through
 * CopySection, recurses into SectionGroup children with the same arguments, and deep-copies any
 * other child, so nesting and the positions of non-section elements stay unchanged. The input is
 * only read, never modified.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using OneNoteGardeBex.Features;

namespace OneNoteGardeBex.OneNote
{
    public static class HierarchyHelper
    {
        /// <summary>
        /// Every element-name test uses this namespace; a child named Section in any other
        /// namespace falls into the plain deep-copy branch.
        /// </summary>
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";

        public static XElement SortSectionsInContainer(XElement container, bool ascending)
        {
            var newContainer = CreateContainer(container);
            var sections = container.Elements(OneNs + "Section").ToList();
            var comparer = new PinyinComparer();
            // Only direct Section children are sorted here; sections inside groups are sorted
            // within their own group by the recursive call.
            var sorted = ascending
                ? sections.OrderBy(s => OneNoteHelper.GetName(s), comparer).ToList()
                : sections.OrderByDescending(s => OneNoteHelper.GetName(s), comparer).ToList();
            // Sorted sections fill the slots where sections stood, in order: children Zeta, group
            // G, Alpha sorted ascending become Alpha, G, Zeta.
            int sectionIndex = 0;
            foreach (var child in container.Elements())
            {
                if (child.Name == OneNs + "Section")
                {
                    newContainer.Add(CopySection(sorted[sectionIndex++]));
                }
                else if (child.Name == OneNs + "SectionGroup")
                {
                    newContainer.Add(SortSectionsInContainer(child, ascending));
                }
                else
                {
                    newContainer.Add(new XElement(child));
                }
            }
            return newContainer;
        }

        public static XElement NumberSectionsInContainer(XElement container)
        {
            var newContainer = CreateContainer(container);
            var sections = container.Elements(OneNs + "Section").ToList();
            // Digits of the section count, at least two: 7 sections give width 2 and names 01 to
            // 07, while 150 sections give width 3 and 001 to 150. Each level counts only its own
            // direct sections.
            int width = Math.Max(2, sections.Count.ToString().Length);
            int seq = 0;
            foreach (var child in container.Elements())
            {
                if (child.Name == OneNs + "Section")
                {
                    seq++;
                    // The list has the same order as the walk, so this is the current child
                    // itself.
                    var section = sections[seq - 1];
                    // Strips an existing leading number and the spaces, dots, dashes or
                    // underscores after it, so renumbering 03 - Plan at position 1 yields 01 Plan
                    // rather than stacking prefixes.
                    string name = Regex.Replace(OneNoteHelper.GetName(section), @"^\d+[\s\.\-_]*", "");
                    var copy = CopySection(section);
                    copy.SetAttributeValue("name", seq.ToString().PadLeft(width, '0') + " " + name);
                    newContainer.Add(copy);
                }
                else if (child.Name == OneNs + "SectionGroup")
                {
                    newContainer.Add(NumberSectionsInContainer(child));
                }
                else
                {
                    newContainer.Add(new XElement(child));
                }
            }
            return newContainer;
        }

        public static XElement ChangeSectionColor(XElement container, string sectionId, string colorHex)
        {
            var newContainer = CreateContainer(container);
            foreach (var child in container.Elements())
            {
                if (child.Name == OneNs + "Section")
                {
                    var copy = CopySection(child);
                    // The ID match ignores case and is applied at every nesting level; when
                    // nothing matches, the result differs only in timestamps.
                    if (string.Equals(OneNoteHelper.GetId(child), sectionId, StringComparison.OrdinalIgnoreCase))
                        copy.SetAttributeValue("color", colorHex);
                    newContainer.Add(copy);
                }
                else if (child.Name == OneNs + "SectionGroup")
                {
                    newContainer.Add(ChangeSectionColor(child, sectionId, colorHex));
                }
                else
                {
                    newContainer.Add(new XElement(child));
                }
            }
            return newContainer;
        }

        /// <summary>
        /// Depth-first list of sections whose paths are joined by a spaced slash: section Plan
        /// inside group Work under an empty prefix yields Work / Plan. Groups themselves and other
        /// children add no entry.
        /// </summary>
        public static List<(string Id, string Path)> CollectSections(XElement container, string prefix)
        {
            var result = new List<(string Id, string Path)>();
            foreach (var child in container.Elements())
            {
                if (child.Name == OneNs + "Section")
                {
                    string name = OneNoteHelper.GetName(child);
                    string path = string.IsNullOrEmpty(prefix) ? name : prefix + " / " + name;
                    result.Add((OneNoteHelper.GetId(child), path));
                }
                else if (child.Name == OneNs + "SectionGroup")
                {
                    string groupName = OneNoteHelper.GetName(child);
                    string path = string.IsNullOrEmpty(prefix) ? groupName : prefix + " / " + groupName;
                    result.AddRange(CollectSections(child, path));
                }
            }
            return result;
        }

        /// <summary>
        /// Copies the element name and every attribute but no children, replacing lastModifiedTime
        /// with the current UTC time in round-trip format and adding it when absent.
        /// </summary>
        private static XElement CreateContainer(XElement container)
        {
            var newContainer = new XElement(container.Name);
            foreach (var attr in container.Attributes())
            {
                if (attr.Name.LocalName == "lastModifiedTime")
                    newContainer.SetAttributeValue(attr.Name, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                else
                    newContainer.SetAttributeValue(attr.Name, attr.Value);
            }
            if (newContainer.Attribute("lastModifiedTime") == null)
                newContainer.SetAttributeValue("lastModifiedTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            return newContainer;
        }

        /// <summary>
        /// Rebuilds a section from its ID, name, a fresh lastModifiedTime and only the color, path,
        /// isCurrentlyViewed and locked attributes; all other attributes and child elements are
        /// left out.
        /// </summary>
        public static XElement CopySection(XElement section)
        {
            var newSection = new XElement(OneNs + "Section",
                new XAttribute("ID", OneNoteHelper.GetId(section)),
                new XAttribute("name", OneNoteHelper.GetName(section)),
                new XAttribute("lastModifiedTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
            foreach (var attrName in new[] { "color", "path", "isCurrentlyViewed", "locked" })
            {
                var a = section.Attribute(attrName);
                if (a != null)
                    newSection.SetAttributeValue(attrName, a.Value);
            }
            return newSection;
        }
    }
}

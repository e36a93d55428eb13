/*
 * Stateless helpers that read and reorder elements of OneNote 2013 hierarchy XML. The ID and name
 * readers fall back to empty strings, so the sort keys and the change builder never see null. Each
 * sort helper returns a new list ordered by name, by the text of a date attribute, or by a leading
 * number in the name. A list ordered this way can go to BuildHierarchyChange, which emits its
 * children in that same order under a new parent element. The file-size helpers read a section's
 * path attribute, measure the file on disk and format the byte count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace OneNoteGardeBex.OneNote
{
    public static class OneNoteHelper
    {
        /// <summary>
        /// The Is* checks compare full qualified names, so an element with the right local name but
        /// no namespace, or a different one, is not recognised.
        /// </summary>
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";

        public static string GetId(XElement el)
        {
            // ID is tried first and objectID second, so an element carrying both is identified by
            // ID.
            return (string)el.Attribute("ID") ?? (string)el.Attribute("objectID") ?? string.Empty;
        }

        public static string GetName(XElement el)
        {
            return (string)el.Attribute("name") ?? string.Empty;
        }

        public static bool IsPage(XElement el) => el.Name == OneNs + "Page";
        public static bool IsSection(XElement el) => el.Name == OneNs + "Section";
        public static bool IsNotebook(XElement el) => el.Name == OneNs + "Notebook";
        public static bool IsSectionGroup(XElement el) => el.Name == OneNs + "SectionGroup";

        /// <summary>
        /// Both date helpers use the local clock, not UTC, and ignore any page.
        /// </summary>
        public static string GetPageDateTimeString(string format = "yyyy-MM-dd HH:mm") =>
            DateTime.Now.ToString(format);

        public static string GetPageDateString(string format = "yyyy-MM-dd") =>
            DateTime.Now.ToString(format);

        public static List<XElement> SortElementsByName(List<XElement> elements, bool ascending)
        {
            // The comparison is culture-aware and case-insensitive. A missing name counts as an
            // empty string, so unnamed elements come first when ascending.
            return ascending
                ? elements.OrderBy(e => GetName(e), StringComparer.CurrentCultureIgnoreCase).ToList()
                : elements.OrderByDescending(e => GetName(e), StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        public static List<XElement> SortElementsByDate(List<XElement> elements, bool ascending, string dateAttr = "dateTime")
        {
            // Values are compared as plain text, not parsed. This matches chronological order only
            // when every value has the same fixed-width layout. Elements without the attribute get
            // "" and sort first when ascending.
            return ascending
                ? elements.OrderBy(e => (string)e.Attribute(dateAttr) ?? "").ToList()
                : elements.OrderByDescending(e => (string)e.Attribute(dateAttr) ?? "").ToList();
        }

        public static List<XElement> SortElementsByNumericPrefix(List<XElement> elements, bool ascending)
        {
            // Pages named "01. Chapter" sort as numbers, not strings.
            return ascending
                ? elements.OrderBy(e => ExtractNumericPrefix(GetName(e))).ToList()
                : elements.OrderByDescending(e => ExtractNumericPrefix(GetName(e))).ToList();
        }

        /// <summary>
        /// An unnumbered or blank name maps to double.MaxValue, so those items go after all
        /// numbered ones when ascending and before them when descending. OrderBy is stable, so ties
        /// keep their input order.
        /// </summary>
        private static double ExtractNumericPrefix(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return double.MaxValue;
            // The fraction part needs a digit after the dot. For example, "01. Chapter" matches
            // only "01" and gives 1, while "2.5 Notes" gives 2.5, so it sorts between 2 and 3.
            Match m = Regex.Match(name.Trim(), @"^(\d+(\.\d+)?)");
            return m.Success && double.TryParse(m.Groups[1].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : double.MaxValue;
        }

        // ── Hierarchy mutation helpers ─────────────────────────────────

        /// <summary>
        /// Builds an hierarchy change element (Notebook/SectionGroup/Section/Page)
        /// with the given ordered children. ID, name, lastModifiedTime and, when set,
        /// color and isCurrentlyViewed are copied from each child element.
        /// </summary>
        public static XElement BuildHierarchyChange(string parentId, List<XElement> orderedChildren)
        {
            // The new root takes the local name of the first child's parent, placed in the OneNote
            // namespace. An empty list, or a first child with no parent, gives "Notebook".
            XElement result = new XElement(OneNs + (orderedChildren.FirstOrDefault()?.Parent?.Name.LocalName ?? "Notebook"),
                new XAttribute("ID", parentId));

            foreach (XElement child in orderedChildren)
            {
                // Reusing child.Name keeps each child's namespace and element type. Only the
                // attributes listed here are carried over, and grandchildren are not copied.
                XElement changed = new XElement(child.Name,
                    new XAttribute("ID", GetId(child)),
                    new XAttribute("name", GetName(child)),
                    new XAttribute("lastModifiedTime", (string)child.Attribute("lastModifiedTime") ?? DateTime.UtcNow.ToString("o")));
                string color = (string)child.Attribute("color");
                // Blank or whitespace values are left out rather than written as empty attributes.
                if (!string.IsNullOrWhiteSpace(color))
                {
                    changed.Add(new XAttribute("color", color));
                }
                string viewed = (string)child.Attribute("isCurrentlyViewed");
                if (!string.IsNullOrWhiteSpace(viewed))
                {
                    changed.Add(new XAttribute("isCurrentlyViewed", viewed));
                }
                result.Add(changed);
            }
            return result;
        }

        // ── File-size helpers for Properties / indicators ───────────────

        /// <summary>Returns the file path stored in the element's "path" attribute.</summary>
        public static string GetSectionFilePath(XElement section)
        {
            return (string)section.Attribute("path") ?? string.Empty;
        }

        /// <summary>Returns the file size in bytes, or 0 if unavailable.</summary>
        public static long GetSectionFileSize(XElement section)
        {
            string path = GetSectionFilePath(section);
            // A result of 0 cannot tell an empty file apart from a missing path or file, or from a
            // failed lookup.
            if (string.IsNullOrWhiteSpace(path)) return 0L;
            // Any exception, such as an invalid path or denied access, is caught and also reported
            // as 0.
            try
            {
                FileInfo fi = new FileInfo(path);
                return fi.Exists ? fi.Length : 0L;
            }
            catch { return 0L; }
        }

        /// <summary>Formats a byte count to human-readable "1.2 MB" / "512 KB" / "24 B" etc.</summary>
        public static string FormatFileSize(long bytes)
        {
            // Thresholds are binary. For example, 1023 gives "1023 B", 1536 gives "1.5 KB" and
            // 5,000,000 gives "4.8 MB". Sizes beyond that stay in MB.
            if (bytes < 1024L) return $"{bytes} B";
            if (bytes < 1024L * 1024L) return $"{bytes / 1024.0:F1} KB";
            return $"{bytes / (1024.0 * 1024.0):F1} MB";
        }
    }
}

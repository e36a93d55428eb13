// Stand-in for the OneNote application object: implements the add-in's IOneNoteApplication over
// notebooks kept in one XML file in OneNote's 2013 hierarchy schema, where each Page element also
// holds its page content. Every call works on that XML and saves the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.OneNote.Interop;

namespace OneNoteHost
{
    public class OneNoteApplication : IOneNoteApplication
    {
        public static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";
        private static readonly string[] HierarchyNames = { "Notebooks", "Notebook", "SectionGroup", "Section", "Page" };

        private readonly object _gate = new object();
        private readonly string _path;
        private readonly XDocument _store;

        public OneNoteApplication(string storePath)
        {
            _path = storePath;
            _store = XDocument.Load(storePath);
        }

        /// <summary>Raised after every change has been saved.</summary>
        public event EventHandler Changed;

        /// <summary>A copy of the whole store, for display.</summary>
        public XElement Snapshot()
        {
            lock (_gate) return new XElement(_store.Root);
        }

        public Windows GetWindows()
        {
            lock (_gate)
            {
                Func<string, string> current = kind => (string)_store.Root.Descendants(OneNs + kind)
                    .FirstOrDefault(e => (string)e.Attribute("isCurrentlyViewed") == "true")?.Attribute("ID");
                return new HostWindows(new HostWindow(current("Notebook"), current("Section"), current("Page")));
            }
        }

        /// <summary>
        /// The schema argument is ignored, and any scope other than hsSelf, hsNotebooks and
        /// hsSections gives everything down to pages. Pages never carry their content here, unlike
        /// OneNote with hsPages.
        /// </summary>
        public void GetHierarchy(string startNodeId, HierarchyScope scope, out string hierarchyXml, XMLSchema schema)
        {
            lock (_gate)
            {
                var start = string.IsNullOrEmpty(startNodeId) ? _store.Root : Find(startNodeId);
                int depth = scope == HierarchyScope.hsNotebooks ? 1 : scope == HierarchyScope.hsSections ? 3 : 4;
                var copy = CopyHierarchy(start, scope == HierarchyScope.hsSelf ? 0 : depth, scope == HierarchyScope.hsChildren);
                copy.SetAttributeValue(XNamespace.Xmlns + "one", OneNs.NamespaceName);
                hierarchyXml = copy.ToString(SaveOptions.DisableFormatting);
            }
        }

        public void UpdateHierarchy(string changesXml, XMLSchema schema)
        {
            lock (_gate)
            {
                var change = XElement.Parse(changesXml);
                string id = (string)change.Attribute("ID");
                ApplyHierarchy(change, string.IsNullOrEmpty(id) ? _store.Root : Find(id));
                Save();
            }
        }

        public void GetPageContent(string pageId, out string pageXml, PageInfo pageInfo, XMLSchema schema)
        {
            lock (_gate)
            {
                var page = new XElement(FindPage(pageId));
                page.SetAttributeValue(XNamespace.Xmlns + "one", OneNs.NamespaceName);
                if ((pageInfo & PageInfo.piSelection) == 0)
                    foreach (var e in page.Descendants()) e.SetAttributeValue("selected", null);
                pageXml = page.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// expectedLastModified and force are ignored, so an update always goes through. OneNote
        /// refuses the update when the page has changed since the given time.
        /// </summary>
        public void UpdatePageContent(string pageChangesXml, DateTime expectedLastModified, XMLSchema schema, bool force)
        {
            lock (_gate)
            {
                var changed = XElement.Parse(pageChangesXml);
                var page = FindPage((string)changed.Attribute("ID"));
                // OneNote names a page after its title and keeps a creation date it is given.
                string name = changed.Element(OneNs + "Title")?.Descendants(OneNs + "T").Select(t => OneNoteGardeBex.OneNote.PageParser.StripHtml(t.Value)).FirstOrDefault()
                    ?? (string)changed.Attribute("name")
                    ?? (string)page.Attribute("name");
                page.ReplaceNodes(changed.Elements());
                page.SetAttributeValue("name", name);
                if (changed.Attribute("dateTime") != null) page.SetAttributeValue("dateTime", (string)changed.Attribute("dateTime"));
                page.SetAttributeValue("lastModifiedTime", Now());
                Save();
            }
        }

        public void CreateNewPage(string sectionId, out string pageId, NewPageStyle style)
        {
            lock (_gate)
            {
                var section = Find(sectionId);
                if (section.Name != OneNs + "Section") throw new ArgumentException("Not a section: " + sectionId);
                pageId = NewId();
                section.Add(new XElement(OneNs + "Page", new XAttribute("ID", pageId), new XAttribute("name", ""),
                    new XAttribute("dateTime", Now()), new XAttribute("lastModifiedTime", Now()), new XAttribute("pageLevel", "1")));
                Save();
            }
        }

        /// <summary>
        /// deletePermanently and expectedLastModified are ignored, and the object is always taken
        /// out of the file. OneNote moves it to its recycle bin unless asked to delete permanently.
        /// </summary>
        public void DeleteHierarchy(string objectId, DateTime expectedLastModified, bool deletePermanently)
        {
            lock (_gate)
            {
                var element = Find(objectId);
                var parent = element.Parent;
                bool wasCurrent = (string)element.Attribute("isCurrentlyViewed") == "true";
                element.Remove();
                // The view falls back to the first page of the section that held the page.
                var fallback = parent.Elements(OneNs + "Page").FirstOrDefault();
                if (wasCurrent && fallback != null) fallback.SetAttributeValue("isCurrentlyViewed", "true");
                Save();
            }
        }

        /// <summary>
        /// objectId and newWindow are ignored. Only the hierarchy object is navigated to, and in
        /// the same window.
        /// </summary>
        public void NavigateTo(string hierarchyObjectId, string objectId, bool newWindow)
        {
            lock (_gate)
            {
                var target = Find(hierarchyObjectId);
                if (target.Name != OneNs + "Page")
                    target = target.Descendants(OneNs + "Page").FirstOrDefault() ?? target;
                foreach (var e in _store.Root.Descendants()) e.SetAttributeValue("isCurrentlyViewed", null);
                foreach (var e in target.AncestorsAndSelf().Where(e => e.Name != OneNs + "SectionGroup" && e.Parent != null))
                    e.SetAttributeValue("isCurrentlyViewed", "true");
                Save();
            }
        }

        /// <summary>Writes the page or section as XML, whatever the format: this stand-in renders nothing.</summary>
        public void Publish(string hierarchyId, string targetFilePath, PublishFormat format, string exporterClsid = "")
        {
            lock (_gate)
            {
                var copy = new XElement(Find(hierarchyId));
                copy.SetAttributeValue(XNamespace.Xmlns + "one", OneNs.NamespaceName);
                copy.Save(targetFilePath);
            }
        }

        /// <summary>Opens a section file written by Publish as a new section beside the given section.</summary>
        public void OpenHierarchy(string path, string relativeToObjectId, out string objectId, CreateFileType createFileType)
        {
            lock (_gate)
            {
                var section = XElement.Load(path);
                if (section.Name != OneNs + "Section") throw new InvalidDataException("Not a section file: " + path);
                foreach (var e in section.DescendantsAndSelf().Where(e => e.Attribute("ID") != null))
                    e.SetAttributeValue("ID", NewId());
                foreach (var e in section.DescendantsAndSelf()) e.SetAttributeValue("isCurrentlyViewed", null);
                section.SetAttributeValue("name", Path.GetFileNameWithoutExtension(path));
                section.SetAttributeValue("path", Path.GetFullPath(path));
                Find(relativeToObjectId).AddAfterSelf(section);
                objectId = (string)section.Attribute("ID");
                Save();
            }
        }

        /// <summary>
        /// pageContentObjectId is ignored, so the link always points at the hierarchy object, never
        /// at an object on the page as in OneNote.
        /// </summary>
        public void GetHyperlinkToObject(string hierarchyId, string pageContentObjectId, out string hyperlink)
        {
            lock (_gate)
            {
                var target = Find(hierarchyId);
                hyperlink = "onenote:#" + Uri.EscapeDataString((string)target.Attribute("name") ?? "")
                    + "&object-id=" + Uri.EscapeDataString(hierarchyId);
            }
        }

        private XElement Find(string id)
        {
            return _store.Root.Descendants().FirstOrDefault(e => IsHierarchy(e) && string.Equals((string)e.Attribute("ID"), id, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("Object not found: " + id);
        }

        private XElement FindPage(string id)
        {
            var page = Find(id);
            if (page.Name != OneNs + "Page") throw new ArgumentException("Not a page: " + id);
            return page;
        }

        private static bool IsHierarchy(XElement e) => e.Name.Namespace == OneNs && HierarchyNames.Contains(e.Name.LocalName);

        private static int Depth(XElement e) => e.Name.LocalName == "SectionGroup" ? 2 : Array.IndexOf(HierarchyNames, e.Name.LocalName);

        /// <summary>The element with the hierarchy below it down to the given depth; pages come without content.</summary>
        private static XElement CopyHierarchy(XElement e, int maxDepth, bool childrenOnly)
        {
            var copy = new XElement(e.Name, e.Attributes().Where(a => !a.IsNamespaceDeclaration));
            foreach (var child in e.Elements().Where(c => IsHierarchy(c) && Depth(c) <= maxDepth))
                copy.Add(childrenOnly ? new XElement(child.Name, child.Attributes()) : CopyHierarchy(child, maxDepth, false));
            return copy;
        }

        /// <summary>
        /// Takes names, colours, subpage marks and the order of the listed children; unlisted
        /// children keep their place, and an object listed under another parent moves there.
        /// </summary>
        private void ApplyHierarchy(XElement change, XElement target)
        {
            // A page renamed here takes the new name as its title too, as in OneNote.
            string newName = (string)change.Attribute("name");
            if (newName != null && newName != (string)target.Attribute("name"))
                target.Element(OneNs + "Title")?.Descendants(OneNs + "T").FirstOrDefault()?.ReplaceNodes(new XCData(WebUtility.HtmlEncode(newName)));
            foreach (var attr in new[] { "name", "color" })
                if (change.Attribute(attr) != null) target.SetAttributeValue(attr, (string)change.Attribute(attr));
            if (target.Name == OneNs + "Page")
            {
                target.SetAttributeValue("pageLevel", (string)change.Attribute("pageLevel"));
                target.SetAttributeValue("isSubPage", (string)change.Attribute("isSubPage"));
            }

            var listed = change.Elements().Where(IsHierarchy).Select(c => Tuple.Create(c, Find((string)c.Attribute("ID")))).ToList();
            var listedSet = new HashSet<XElement>(listed.Select(l => l.Item2));
            var queue = new Queue<XElement>(listed.Select(l => l.Item2));
            var order = new List<XElement>();
            foreach (var child in target.Elements().Where(IsHierarchy).ToList())
                order.Add(listedSet.Contains(child) ? queue.Dequeue() : child);
            order.AddRange(queue);
            foreach (var child in order) child.Remove();
            target.Add(order);
            foreach (var l in listed) ApplyHierarchy(l.Item1, l.Item2);
        }

        private void Save()
        {
            _store.Save(_path);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private static string NewId() => "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}{1}{B0}";

        private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

        private sealed class HostWindows : Windows
        {
            public HostWindows(Window window) { CurrentWindow = window; }
            public Window CurrentWindow { get; }
        }

        private sealed class HostWindow : Window
        {
            public HostWindow(string notebookId, string sectionId, string pageId)
            {
                CurrentNotebookId = notebookId;
                CurrentSectionId = sectionId;
                CurrentPageId = pageId;
            }
            public string CurrentNotebookId { get; }
            public string CurrentSectionId { get; }
            public string CurrentPageId { get; }
        }
    }
}

/*
 * Wraps a running OneNote COM application behind calls that take and return strings and XElements.
 * The constructor finds the application once and keeps it in _app, and every later call uses that
 * instance. Reads fetch page or hierarchy XML in the 2013 schema. They either return the raw
 * string, parse a page into a PageContent, or pick out Page, Section or Notebook elements. Writes
 * send page or hierarchy XML back in the same schema. The current-window getters return empty
 * strings instead of null, and GetCurrentPage turns an empty page ID into an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using OneNoteGardeBex.OneNote.Interop;
using OneNoteGardeBex.OneNote.Models;
using InteropOneNote = Microsoft.Office.Interop.OneNote;

namespace OneNoteGardeBex.OneNote
{
    public class OneNoteProvider
    {
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";

        private readonly IOneNoteApplication _app;

        public OneNoteProvider()
        {
            // A running instance found through the COM running-object table wins. The add-in's
            // stored application is used only when that lookup throws.
            object obj;
            try
            {
                obj = Marshal.GetActiveObject("OneNote.Application");
            }
            catch
            {
                obj = OneNoteGardeBex.AddIn.Connect.Instance?.OneNoteApp;
            }
            
            // If the first lookup succeeds with an object of the wrong type, the fallback is not
            // tried and the cast error below is raised.
            if (obj == null) throw new InvalidOperationException("OneNote application not available.");
            _app = obj as IOneNoteApplication
                ?? throw new InvalidOperationException("Cast to IOneNoteApplication failed.");
        }

        /// <summary>Returns the underlying COM application object for direct interop calls.</summary>
        public IOneNoteApplication App => _app;

        // ── High-level accessors ── thin wrappers over raw XML operations ──

        public string GetCurrentPageId()
        {
            // The result is empty when there are no windows, no current window or no current page.
            // The section and notebook getters below follow the same rule.
            InteropOneNote.Windows wins = _app.GetWindows();
            return wins?.CurrentWindow == null ? string.Empty
                 : wins.CurrentWindow.CurrentPageId ?? string.Empty;
        }

        public string GetCurrentSectionId()
        {
            InteropOneNote.Windows wins = _app.GetWindows();
            return wins?.CurrentWindow == null ? string.Empty
                 : wins.CurrentWindow.CurrentSectionId ?? string.Empty;
        }

        public string GetCurrentNotebookId()
        {
            InteropOneNote.Windows wins = _app.GetWindows();
            return wins?.CurrentWindow == null ? string.Empty
                 : wins.CurrentWindow.CurrentNotebookId ?? string.Empty;
        }

        public string GetPageXml(string pageId, InteropOneNote.PageInfo pageInfo = InteropOneNote.PageInfo.piBasic)
        {
            // The default piBasic fetches less page detail than the piAll used by GetPage.
            _app.GetPageContent(pageId, out string xml, pageInfo, InteropOneNote.XMLSchema.xs2013);
            return xml;
        }

        public PageContent GetPage(string pageId)
        {
            // piAll asks for the fullest page content before PageParser builds the model.
            return PageParser.Parse(GetPageXml(pageId, InteropOneNote.PageInfo.piAll));
        }
        
        public PageContent GetCurrentPage()
        {
            string id = GetCurrentPageId();
            // Only whitespace or empty IDs are rejected here. A stale ID fails inside the interop
            // call instead.
            if (string.IsNullOrWhiteSpace(id)) throw new InvalidOperationException("Current page is not available.");
            return GetPage(id);
        }

        /// <summary>
        /// Pushes an updated OneNote page back, passing the lastModifiedTime taken
        /// from the page root element (DateTime.MinValue when missing).
        /// </summary>
        public void UpdatePage(string pageXml)
        {
            string lastMod = XDocument.Parse(pageXml).Root?.Attribute("lastModifiedTime")?.Value;
            // A missing attribute, or one TryParse rejects, leaves dt at DateTime.MinValue;
            // TryParse resets the out value on failure. RoundtripKind keeps a UTC value in UTC.
            DateTime dt = DateTime.MinValue;
            if (!string.IsNullOrWhiteSpace(lastMod)) DateTime.TryParse(lastMod, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dt);
            // The final false is the force flag of UpdatePageContent, so the update is not forced.
            _app.UpdatePageContent(pageXml, dt, InteropOneNote.XMLSchema.xs2013, false);
        }

        public string GetHierarchyXml(string objectId, InteropOneNote.HierarchyScope scope)
        {
            // The scope sets how deep the returned tree goes below objectId.
            _app.GetHierarchy(objectId, scope, out string xml, InteropOneNote.XMLSchema.xs2013);
            return xml;
        }


        // ── Hierarchy mutation ───────────────────────────────────────────

        /// <summary>Push updated hierarchy XML back to OneNote.</summary>
        public void UpdateHierarchy(string hierarchyXml)
        {
            _app.UpdateHierarchy(hierarchyXml, InteropOneNote.XMLSchema.xs2013);
        }

        public string CreatePage(string sectionId)
        {
            // The new page is blank apart from a title, and its ID comes back through the out
            // parameter.
            _app.CreateNewPage(sectionId, out string pageId, InteropOneNote.NewPageStyle.npsBlankPageWithTitle);
            return pageId;
        }

        public void NavigateTo(string objectId)
        {
            // No object within the page is targeted, and no new window is opened.
            _app.NavigateTo(objectId, null, false);
        }

        // ── Hierarchy queries ────────────────────────────────────────────

        public List<XElement> GetSectionPages(string sectionId)
        {
            string xml = GetHierarchyXml(sectionId, InteropOneNote.HierarchyScope.hsPages);
            // Descendants also finds pages nested at any depth below the root.
            return XDocument.Parse(xml)
                            .Descendants(OneNs + "Page")
                            .ToList();
        }

        public List<XElement> GetNotebookSections(string notebookId)
        {
            string xml = GetHierarchyXml(notebookId, InteropOneNote.HierarchyScope.hsSections);
            // Descendants includes sections inside section groups as well as top-level ones.
            return XDocument.Parse(xml)
                            .Descendants(OneNs + "Section")
                            .ToList();
        }

        public List<XElement> GetAllNotebooks()
        {
            // A null object ID asks for the whole hierarchy. Only direct Notebook children of the
            // root are kept, and the list is empty when there is no root.
            string xml = GetHierarchyXml(null, InteropOneNote.HierarchyScope.hsNotebooks);
            return XDocument.Parse(xml).Root?.Elements(OneNs + "Notebook").ToList() ?? new List<XElement>();
        }

        public string GetObjectId(XElement element)
        {
            // Uses the same ID-then-objectID fallback as OneNoteHelper.GetId.
            return (string)element.Attribute("ID") ?? (string)element.Attribute("objectID") ?? string.Empty;
        }

        public string GetObjectName(XElement element)
        {
            return (string)element.Attribute("name") ?? string.Empty;
        }
    }
}

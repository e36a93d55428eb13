using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.AddIn;
using OneNoteGardeBex.Logging;

namespace OneNoteGardeBex.OneNote
{
    /// <summary>
    /// A page snapshot for undo: id plus the page XML as it was before the operation.
    /// </summary>
    public class PageSnapshot
    {
        public string PageId { get; set; }
        public string XmlBefore { get; set; }
    }

    /// <summary>
    /// A single undoable operation. Page-level operations (delete/rename/tag/batch) only need
    /// PageSnapshots; structure operations (sort/number/color) also carry the container hierarchy
    /// and are restored via UpdateHierarchy.
    /// </summary>
    public class UndoEntry
    {
        public string Description { get; set; }
        public string HierarchyObjectId { get; set; }
        public string HierarchyXml { get; set; }
        public List<PageSnapshot> PageSnapshots { get; } = new List<PageSnapshot>();
        public List<string> PageIdsToDelete { get; } = new List<string>();

        /// <summary>
        /// An entry with no page snapshots, no hierarchy XML and no pages to delete is dropped by
        /// Push, so it never occupies a slot on the stack.
        /// </summary>
        public bool IsEmpty => PageSnapshots.Count == 0 && string.IsNullOrEmpty(HierarchyXml) && PageIdsToDelete.Count == 0;
    }

    /// <summary>
    /// Session-only undo/redo stack. Captures page/section XML before an operation so it can be
    /// restored via UpdateHierarchy/UpdatePageContent. Cleared when the OneNote session changes.
    /// </summary>
    public static class UndoManager
    {
        /// <summary>
        /// Oldest entries are evicted first once the stack exceeds this depth, so at most the last
        /// 20 operations can be undone.
        /// </summary>
        private const int MaxDepth = 20;

        private static readonly object _gate = new object();
        private static readonly LinkedList<UndoEntry> _stack = new LinkedList<UndoEntry>();

        public static bool CanUndo { get { lock (_gate) return _stack.Count > 0; } }

        public static int Count { get { lock (_gate) return _stack.Count; } }

        public static string PeekDescription
        {
            get { lock (_gate) return _stack.Last?.Value.Description; }
        }

        /// <summary>Record a single-page change (rename / tag / set link / plain edit).</summary>
        public static void PushPage(string pageId, string xmlBefore, string description)
        {
            var e = new UndoEntry { Description = description };
            e.PageSnapshots.Add(new PageSnapshot { PageId = pageId, XmlBefore = xmlBefore });
            Push(e);
        }

        /// <summary>Record a batch of page changes as a single undoable step.</summary>
        public static void PushPageBatch(IEnumerable<PageSnapshot> snapshots, string description)
        {
            var e = new UndoEntry { Description = description };
            if (snapshots != null) e.PageSnapshots.AddRange(snapshots);
            Push(e);
        }

        /// <summary>Record a structure change (sort/number/color): the container XML before the UpdateHierarchy.</summary>
        public static void PushHierarchy(string objectId, string xmlBefore, string description)
        {
            Push(new UndoEntry { Description = description, HierarchyObjectId = objectId, HierarchyXml = xmlBefore });
        }

        /// <summary>Record created pages (e.g. merge target) so undo removes them again.</summary>
        public static void PushCreatedPages(IEnumerable<string> pageIds, string description)
        {
            var e = new UndoEntry { Description = description };
            if (pageIds != null) e.PageIdsToDelete.AddRange(pageIds);
            Push(e);
        }

        /// <summary>Push a fully built entry (used when an operation needs to record several facets).</summary>
        public static void PushOperation(UndoEntry entry) => Push(entry);

        /// <summary>Clear the whole stack (new OneNote session / manual reset).</summary>
        public static void Clear()
        {
            lock (_gate) _stack.Clear();
            NotifyUi();
        }

        /// <summary>Pop and apply the last entry. Returns true on success; the description of the entry is passed out.</summary>
        public static bool TryUndo(OneNoteProvider provider, out string description)
        {
            description = null;
            UndoEntry entry;
            // The entry is popped under the lock but applied outside it, so the COM calls to
            // OneNote never run while holding _gate.
            lock (_gate)
            {
                if (_stack.Count == 0) return false;
                entry = _stack.Last.Value;
                _stack.RemoveLast();
            }

            description = entry.Description;
            try
            {
                // Page snapshots are restored first, then the hierarchy, then created pages are
                // deleted; a failure at any step stops the rest and re-queues the whole entry.
                foreach (var s in entry.PageSnapshots)
                    provider.App.UpdatePageContent(s.XmlBefore, DateTime.MinValue, XMLSchema.xs2013, false);

                if (!string.IsNullOrEmpty(entry.HierarchyXml))
                {
                    var doc = XDocument.Parse(entry.HierarchyXml);
                    if (doc.Root != null)
                    {
                        // Every lastModifiedTime in the saved XML is bumped to now, so the stored
                        // pre-operation timestamps are not sent back in the update.
                        foreach (var el in doc.Root.DescendantsAndSelf())
                        {
                            if (el.Attribute("lastModifiedTime") != null)
                                el.SetAttributeValue("lastModifiedTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                        }
                        provider.App.UpdateHierarchy(doc.ToString(SaveOptions.DisableFormatting), XMLSchema.xs2013);
                    }
                }

                // Undo a merge: remove the pages the operation created (deleted to Recycle Bin, recoverable).
                foreach (var id in entry.PageIdsToDelete)
                {
                    DeletePageSoftly(provider, id);
                }

                Logger.Info("Undo executed: " + entry.Description);
                NotifyUi();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Undo failed: " + entry.Description, ex);
                lock (_gate)
                {
                    // A failed entry goes back on top only if there is room; when the stack was
                    // refilled to MaxDepth meanwhile, the entry is lost. Steps applied before the
                    // failure are not rolled back.
                    if (_stack.Count < MaxDepth) _stack.AddLast(entry);
                }
                NotifyUi();
                return false;
            }
        }

        private static void Push(UndoEntry entry)
        {
            // Null and empty entries are ignored silently, with no UI refresh.
            if (entry == null || entry.IsEmpty) return;
            lock (_gate)
            {
                _stack.AddLast(entry);
                while (_stack.Count > MaxDepth) _stack.RemoveFirst();
            }
            NotifyUi();
        }

        // Fetch the page's current server lastModifiedTime and delete it (goes to the notebook Recycle Bin),
        // used to undo a merge creation step.
        private static void DeletePageSoftly(OneNoteProvider provider, string pageId)
        {
            try
            {
                // If the timestamp is missing or unparsable, lastMod stays DateTime.MinValue when
                // it is passed to DeleteHierarchy.
                provider.App.GetPageContent(pageId, out string xml, PageInfo.piBasic, XMLSchema.xs2013);
                DateTime lastMod = DateTime.MinValue;
                if (!string.IsNullOrWhiteSpace(xml))
                {
                    var doc = XDocument.Parse(xml);
                    var attr = doc.Root?.Attribute("lastModifiedTime");
                    if (attr != null)
                        DateTime.TryParse(attr.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastMod);
                }
                provider.App.DeleteHierarchy(pageId, lastMod, false);
            }
            catch (Exception ex)
            {
                Logger.Error("Undo: failed to delete created page " + pageId, ex);
                // Rethrown so TryUndo treats the whole undo as failed and re-queues the entry.
                throw;
            }
        }

        private static void NotifyUi()
        {
            // Ribbon refresh errors are swallowed so a UI problem never fails a push, clear or
            // undo.
            try { RibbonState.InvalidateControl("btnUndo"); }
            catch { }
        }
    }
}

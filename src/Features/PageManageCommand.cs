/*
 * Carries out page-level commands on the current OneNote section or page: sorting, pinning,
 * numbering, renaming, merging, splitting, building a table of contents, moving to another
 * section, and showing statistics. Each public command gets the provider, reads hierarchy or page
 * XML, pushes an undo snapshot before it writes anything, builds new XML and sends it back through
 * UpdateHierarchy or UpdatePage. Any exception is logged and shown to the user as an error
 * message. Commands that change the page list keep each top-level page together with the subpages
 * that follow it, using BuildPageBlocks and IsSubPage. Each rewritten page goes through CopyPage,
 * so it carries only a small set of attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;
using OneNoteGardeBex.UI.ThemedControls;

namespace OneNoteGardeBex.Features
{
    public static class PageManageCommand
    {
        /// <summary>
        /// The 2013 OneNote schema namespace. Every element lookup and every element built here is
        /// qualified with it; lookups with an unqualified name would find nothing.
        /// </summary>
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";

        public static void SortPagesAscending()
        {
            SortPages(true);
        }

        public static void SortPagesDescending()
        {
            SortPages(false);
        }

        /// <summary>
        /// Sorts whole blocks, meaning a top-level page plus its following subpages, by the first
        /// page's name, so subpages never leave their parent. The undo snapshot is pushed before
        /// the hierarchy is rewritten. The rewritten section then lists every page in the new
        /// order.
        /// </summary>
        private static void SortPages(bool ascending)
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string sectionId = provider.GetCurrentSectionId();
                if (string.IsNullOrWhiteSpace(sectionId))
                {
                    Msg.Warn(Strings.Page_NoSection);
                    return;
                }

                string xml = provider.GetHierarchyXml(sectionId, HierarchyScope.hsPages);
                var sectionRoot = XDocument.Parse(xml).Root;
                var pages = sectionRoot?.Elements(OneNs + "Page").ToList();
                // A section with zero or one page has nothing to reorder, so it only shows a
                // notice and writes no undo entry.
                if (pages == null || pages.Count < 2)
                {
                    Msg.Info(Strings.Page_NeedTwoPages);
                    return;
                }

                UndoManager.PushHierarchy(sectionId, xml, Strings.Undo_Action("sortpages"));

                var blocks = BuildPageBlocks(pages);
                var comparer = new PinyinComparer();
                // LINQ OrderBy and OrderByDescending are stable, so blocks whose names compare
                // equal keep their current relative order.
                var sorted = ascending
                    ? blocks.OrderBy(b => OneNoteHelper.GetName(b[0]), comparer).ToList()
                    : blocks.OrderByDescending(b => OneNoteHelper.GetName(b[0]), comparer).ToList();

                // The new Section element holds only the ID and the copied page list; the page
                // order inside it is what sets the new order.
                var newSection = new XElement(OneNs + "Section",
                    new XAttribute("ID", sectionId));
                foreach (var block in sorted)
                {
                    foreach (var page in block)
                    {
                        newSection.Add(CopyPage(page));
                    }
                }
                provider.UpdateHierarchy(newSection.ToString(SaveOptions.DisableFormatting));
                Logger.Info("Pages sorted " + (ascending ? "ascending" : "descending") + " in section " + sectionId);
                Msg.Info(Strings.Page_SortDone);
            }
            catch (Exception ex)
            {
                Logger.Error("SortPages failed", ex);
                Msg.Error(Strings.Page_SortError(ex.Message));
            }
        }

        public static void PinPageTop()
        {
            PinPage(true);
        }

        public static void PinPageBottom()
        {
            PinPage(false);
        }

        /// <summary>
        /// Moves the current page to the top or bottom of its section. A top-level page moves
        /// together with its subpages. A subpage moves alone and loses its subpage attributes, so
        /// it lands as a top-level page. Unlike the other commands it returns silently, with no
        /// message, when the section has fewer than two pages or the page is not found, and it
        /// shows nothing on success.
        /// </summary>
        private static void PinPage(bool toTop)
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Page_NoPage);
                    return;
                }

                // The section ID is not checked here; an empty ID reaches GetHierarchyXml, and any
                // failure there ends in the catch block.
                string sectionId = provider.GetCurrentSectionId();
                string xml = provider.GetHierarchyXml(sectionId, HierarchyScope.hsPages);
                var sectionRoot = XDocument.Parse(xml).Root;
                var pages = sectionRoot?.Elements(OneNs + "Page").ToList();
                if (pages == null || pages.Count < 2) return;

                var blocks = BuildPageBlocks(pages);
                // The block is found by page ID, so a subpage resolves to its parent's block. The
                // block is then narrowed below.
                var blockIdx = blocks.FindIndex(b => b.Any(p => OneNoteHelper.GetId(p) == pageId));
                if (blockIdx < 0) return;

                UndoManager.PushHierarchy(sectionId, xml, Strings.Undo_Action("pinpage"));
                var block = blocks[blockIdx];
                var current = block.First(p => OneNoteHelper.GetId(p) == pageId);
                List<XElement> top;
                // For a subpage, block is reset to just that page, so only it is left out of rest.
                // Its parent and sibling subpages keep their places.
                if (IsSubPage(current))
                {
                    block = new List<XElement> { current };
                    var copy = CopyPage(current);
                    // Removing both attributes makes the copy a top-level page; CopyPage only
                    // re-adds them when the source has them.
                    copy.Attribute("isSubPage")?.Remove();
                    copy.Attribute("pageLevel")?.Remove();
                    top = new List<XElement> { copy };
                }
                else
                {
                    top = block.Select(p => CopyPage(p)).ToList();
                }
                // Every other page keeps its relative order. Only the chosen block, or the single
                // promoted page, moves to the top or the bottom.
                var rest = pages.Where(p => !block.Contains(p)).Select(p => CopyPage(p)).ToList();
                var newSection = new XElement(OneNs + "Section", new XAttribute("ID", sectionId));
                if (toTop)
                {
                    foreach (var p in top) newSection.Add(p);
                    foreach (var p in rest) newSection.Add(p);
                }
                else
                {
                    foreach (var p in rest) newSection.Add(p);
                    foreach (var p in top) newSection.Add(p);
                }
                provider.UpdateHierarchy(newSection.ToString(SaveOptions.DisableFormatting));
                Logger.Info("Page pinned to " + (toTop ? "top" : "bottom") + ": " + pageId);
            }
            catch (Exception ex)
            {
                Logger.Error("PinPage failed", ex);
                Msg.Error(Strings.Page_PinError(ex.Message));
            }
        }

        public static void NumberPages()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string sectionId = provider.GetCurrentSectionId();
                string xml = provider.GetHierarchyXml(sectionId, HierarchyScope.hsPages);
                var sectionRoot = XDocument.Parse(xml).Root;
                var pages = sectionRoot?.Elements(OneNs + "Page").ToList();
                if (pages == null || pages.Count == 0)
                {
                    Msg.Info(Strings.Page_NoPages);
                    return;
                }

                int total = pages.Count(p => !IsSubPage(p));
                if (!Msg.Confirm(Strings.Page_NumberConfirm(total)))
                {
                    return;
                }

                UndoManager.PushHierarchy(sectionId, xml, Strings.Undo_Action("numberpages"));

                // The padding width is at least two digits and grows with the count. For example,
                // 7 pages give 01 to 07, and 123 pages give 001 to 123.
                int width = Math.Max(2, total.ToString().Length);
                var newSection = new XElement(OneNs + "Section", new XAttribute("ID", sectionId));
                int counter = 0;
                foreach (var page in pages)
                {
                    // Subpages are copied unchanged and do not advance the counter, so only
                    // top-level pages are numbered and total matches the confirmation count.
                    if (IsSubPage(page))
                    {
                        newSection.Add(CopyPage(page));
                        continue;
                    }
                    counter++;
                    string name = OneNoteHelper.GetName(page);
                    // Strips an existing leading number and its separators before adding the new
                    // one, so numbering can run again. For example, "03 - Intro" becomes "Intro",
                    // then "01 Intro" for the first page. This also strips digits that were simply
                    // part of the title, such as "2024 plan".
                    name = Regex.Replace(name, @"^\d+[\s\.\-_]*", "");
                    string newName = counter.ToString().PadLeft(width, '0') + " " + name;
                    newSection.Add(CopyPage(page, newName));
                }
                provider.UpdateHierarchy(newSection.ToString(SaveOptions.DisableFormatting));
                Logger.Info(string.Format("Numbered {0} top-level pages in section {1}", total, sectionId));
                Msg.Info(Strings.Page_NumberDone);
            }
            catch (Exception ex)
            {
                Logger.Error("NumberPages failed", ex);
                Msg.Error(Strings.Page_NumberError(ex.Message));
            }
        }

        /// <summary>
        /// Appends the outlines of the checked pages to the first checked page. The source pages
        /// are left in place, so only the target page is snapshotted for undo. Each copied outline
        /// is placed below the lowest content already on the target.
        /// </summary>
        public static void MergePages()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                if (string.IsNullOrWhiteSpace(provider.GetCurrentPageId()))
                {
                    Msg.Warn(Strings.Page_MergeFirst);
                    return;
                }

                string sectionId = provider.GetCurrentSectionId();
                var pages = provider.GetSectionPages(sectionId);
                // Dialog indices match positions in pages, which is how the chosen items are
                // mapped back to page elements below.
                var items = pages.Select((p, i) => string.Format("{0}. {1}",
                    i + 1, OneNoteHelper.GetName(p) ?? Strings.Untitled)).ToList();

                var selected = ShowMultiSelectDialog(Strings.Page_MergeTitle, items);
                if (selected == null || selected.Count < 2)
                {
                    Msg.Warn(Strings.Page_MergeSelect);
                    return;
                }

                // The first checked item is the target. Every box starts checked, so by default
                // the first page of the section receives all the others.
                int targetIdx = selected[0];
                var sourceIndices = selected.Skip(1).ToList();

                var targetPage = pages[targetIdx];
                string targetId = OneNoteHelper.GetId(targetPage);
                string targetName = OneNoteHelper.GetName(targetPage) ?? Strings.Page_MergedPage;

                if (!Msg.Confirm(Strings.Page_MergeConfirm(sourceIndices.Count, targetName)))
                    return;

                var targetXml = provider.GetPageXml(targetId, PageInfo.piAll);
                UndoManager.PushPage(targetId, targetXml, Strings.Undo_Action("merge"));

                var targetDoc = XDocument.Parse(targetXml);
                var targetRoot = targetDoc.Root;

                var mergedSources = new List<(string id, string xml, string name)>();
                // The starting y comes from the target's existing outlines (see
                // CalculateNextOutlineY). Each appended outline is then placed 100 units below the
                // one before, whatever its own height.
                double nextY = CalculateNextOutlineY(targetDoc);

                foreach (int idx in sourceIndices)
                {
                    var sourcePage = pages[idx];
                    string sourceId = OneNoteHelper.GetId(sourcePage);
                    // Skips entries with no ID and the target itself, so selecting the target
                    // twice cannot merge it into itself. mergedSources therefore counts only the
                    // pages actually merged.
                    if (string.IsNullOrWhiteSpace(sourceId) || sourceId == targetId)
                        continue;
                    var sourceXml = provider.GetPageXml(sourceId, PageInfo.piAll);
                    var sourceDoc = XDocument.Parse(sourceXml);
                    mergedSources.Add((sourceId, sourceXml, OneNoteHelper.GetName(sourcePage)));

                    foreach (var outline in sourceDoc.Root?.Elements(OneNs + "Outline") ?? Enumerable.Empty<XElement>())
                    {
                        var pos = outline.Element(OneNs + "Position");
                        // Only y is overwritten when a Position exists, so the outline keeps its
                        // own x. A new Position uses x = 36.
                        if (pos != null)
                        {
                            pos.SetAttributeValue("y", FormatDouble(nextY));
                        }
                        else
                        {
                            outline.AddFirst(new XElement(OneNs + "Position",
                                new XAttribute("x", FormatDouble(36)),
                                new XAttribute("y", FormatDouble(nextY))));
                        }
                        targetRoot.Add(outline);
                        nextY += 100;
                    }
                }

                provider.UpdatePage(targetDoc.ToString(SaveOptions.DisableFormatting));
                Logger.Info(string.Format("Merged {0} pages into {1}; source pages kept", mergedSources.Count, targetId));
                Msg.Info(Strings.Page_MergeDone(mergedSources.Count));
            }
            catch (Exception ex)
            {
                Logger.Error("MergePages failed", ex);
                Msg.Error(Strings.Page_MergeError(ex.Message));
            }
        }

        /// <summary>
        /// Splits the current page at heading paragraphs. The first heading's section stays on the
        /// original page, and each later heading starts a new page holding that heading and the
        /// paragraphs after it. Paragraphs before the first heading are never collected, so they
        /// also stay on the original page.
        /// </summary>
        public static void SplitPage()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Page_SplitFirst);
                    return;
                }

                string sectionId = provider.GetCurrentSectionId();
                var xml = provider.GetPageXml(pageId, PageInfo.piAll);
                var doc = XDocument.Parse(xml);
                var root = doc.Root;

                var parts = new List<(string title, List<XElement> elements)>();
                List<XElement> current = null;
                string currentTitle = null;
                // Walks the top-level children of each outline in order. A heading closes the
                // running part and opens a new one, and other elements join the running part.
                // Nested children move with their parent element.
                foreach (var outline in root.Elements(OneNs + "Outline").ToList())
                {
                    var oec = outline.Element(OneNs + "OEChildren");
                    if (oec == null) continue;
                    foreach (var child in oec.Elements().ToList())
                    {
                        // Only OE elements are tested as headings. Other element kinds under
                        // OEChildren still join the current part.
                        if (child.Name == OneNs + "OE" && IsHeading(child))
                        {
                            if (currentTitle != null && current != null)
                                parts.Add((currentTitle, current));
                            var t = child.Element(OneNs + "T");
                            currentTitle = t == null ? string.Empty : PageParser.StripHtml(t.Value);
                            if (string.IsNullOrWhiteSpace(currentTitle)) currentTitle = Strings.Untitled;
                            current = new List<XElement> { child };
                        }
                        else if (current != null)
                        {
                            current.Add(child);
                        }
                    }
                }
                if (currentTitle != null && current != null)
                    parts.Add((currentTitle, current));

                // One part or none means at most one heading, so there is nothing to move and the
                // page is left unchanged.
                if (parts.Count <= 1)
                {
                    Msg.Info(Strings.Page_SplitNoHeading);
                    return;
                }

                if (!Msg.Confirm(Strings.Page_SplitConfirm(parts.Count)))
                    return;

                var remaining = parts.Skip(1).Where(s => s.elements.Count > 0).ToList();
                if (remaining.Count == 0)
                {
                    Msg.Info(Strings.Page_SplitNoHeading);
                    return;
                }

                // The undo entry holds the original page XML and, through its PageIdsToDelete
                // collection, the IDs of pages created below. IDs are added after the entry is
                // pushed, as each page is created.
                var entry = new UndoEntry { Description = Strings.Undo_Action("split") };
                entry.PageSnapshots.Add(new PageSnapshot { PageId = pageId, XmlBefore = xml });
                UndoManager.PushOperation(entry);

                var createdIds = entry.PageIdsToDelete;
                // New pages inherit the source page's dateTime when present, otherwise the current
                // UTC time in round-trip format.
                string msDate = root.Attribute("dateTime")?.Value ?? DateTime.UtcNow.ToString("o");

                foreach (var (title, elements) in remaining)
                {
                    string newPageId;
                    // Pages are created and filled through the raw application object with the
                    // 2013 schema, one page per remaining part.
                    provider.App.CreateNewPage(sectionId, out newPageId, NewPageStyle.npsDefault);
                    createdIds.Add(newPageId);

                    string subXml;
                    provider.App.GetPageContent(newPageId, out subXml, PageInfo.piAll, XMLSchema.xs2013);
                    var subDoc = XDocument.Parse(subXml);
                    var subRoot = subDoc.Root;
                    subRoot.SetAttributeValue("name", title);
                    subRoot.SetAttributeValue("dateTime", msDate);

                    var oec = new XElement(OneNs + "OEChildren");
                    // The XElement copy constructor makes a deep copy, so the originals stay in
                    // doc until they are removed after every new page has been written.
                    foreach (var el in elements) oec.Add(new XElement(el));
                    subRoot.Add(new XElement(OneNs + "Outline",
                        new XElement(OneNs + "Position", new XAttribute("x", "36"), new XAttribute("y", "200")),
                        oec));
                    provider.App.UpdatePageContent(subDoc.ToString(SaveOptions.DisableFormatting),
                        DateTime.MinValue, XMLSchema.xs2013, false);
                }

                // The moved elements are removed from the source only after all new pages exist.
                // Any outline left with an empty OEChildren is then dropped, so no blank outline
                // is left behind.
                foreach (var (title, elements) in remaining)
                    foreach (var el in elements) el.Remove();
                foreach (var outline in root.Elements(OneNs + "Outline").ToList())
                {
                    var oec = outline.Element(OneNs + "OEChildren");
                    if (oec != null && !oec.HasElements) outline.Remove();
                }
                provider.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
                Logger.Info(string.Format("Split page into {0} pages", createdIds.Count));
                Msg.Info(Strings.Page_SplitDone(createdIds.Count));
            }
            catch (Exception ex)
            {
                Logger.Error("SplitPage failed", ex);
                Msg.Error(Strings.Page_SplitError(ex.Message));
            }
        }

        /// <summary>
        /// Applies remove, prefix and suffix edits to the pages checked in the rename dialog, in
        /// that order. For example, remove "old", prefix "A-" and suffix "!" turn "old note" into
        /// "A- note!". Only the selected pages are written into the new Section element.
        /// </summary>
        public static void RenamePages()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string sectionId = provider.GetCurrentSectionId();
                string xml = provider.GetHierarchyXml(sectionId, HierarchyScope.hsPages);
                var sectionRoot = XDocument.Parse(xml).Root;
                var pages = sectionRoot?.Elements(OneNs + "Page").ToList();
                if (pages == null || pages.Count == 0)
                {
                    Msg.Info(Strings.Page_NoPages);
                    return;
                }

                // Names are listed in hierarchy order, so the dialog's selected indices line up
                // with positions in pages.
                var currentNames = pages.Select(OneNoteHelper.GetName).ToList();

                using (var dlg = new RenameDialog(currentNames))
                {
                    if (Msg.ShowDialog(dlg) != DialogResult.OK)
                        return;

                    string prefix = dlg.PrefixText;
                    string suffix = dlg.SuffixText;
                    string remove = dlg.RemoveText;
                    var selectedIndices = dlg.SelectedIndices;

                    if (selectedIndices.Count == 0)
                    {
                        Msg.Warn(Strings.Page_RenameSelect);
                        return;
                    }

                    UndoManager.PushHierarchy(sectionId, xml, Strings.Undo_Action("renamepages"));

                    var newSection = new XElement(OneNs + "Section", new XAttribute("ID", sectionId));
                    for (int i = 0; i < pages.Count; i++)
                    {
                        if (selectedIndices.Contains(i))
                        {
                            var page = pages[i];
                            string name = OneNoteHelper.GetName(page);
                            if (!string.IsNullOrEmpty(remove))
                                name = name.Replace(remove, "");
                            if (!string.IsNullOrEmpty(prefix))
                                name = prefix + name;
                            if (!string.IsNullOrEmpty(suffix))
                                name = name + suffix;
                            newSection.Add(CopyPage(page, name));
                        }
                    }

                    provider.UpdateHierarchy(newSection.ToString(SaveOptions.DisableFormatting));
                    Logger.Info(string.Format("Renamed {0} pages", selectedIndices.Count));
                    Msg.Info(Strings.Page_RenameDone(selectedIndices.Count));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RenamePages failed", ex);
                Msg.Error(Strings.Page_RenameError(ex.Message));
            }
        }

        /// <summary>
        /// Creates a new page in the current section with one link paragraph per page, in section
        /// order, and then navigates to it. The page list is read before the new page is created,
        /// so the table of contents never lists itself.
        /// </summary>
        public static void GenerateToc()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string sectionId = provider.GetCurrentSectionId();
                if (string.IsNullOrWhiteSpace(sectionId))
                {
                    Msg.Warn(Strings.Page_NoSection);
                    return;
                }

                string xml = provider.GetHierarchyXml(sectionId, HierarchyScope.hsPages);
                var pages = XDocument.Parse(xml).Root?.Elements(OneNs + "Page").ToList();
                if (pages == null || pages.Count == 0)
                {
                    Msg.Info(Strings.Page_NoPages);
                    return;
                }

                if (!Msg.Confirm(Strings.Toc_Confirm(pages.Count)))
                    return;

                string tocPageId;
                provider.App.CreateNewPage(sectionId, out tocPageId, NewPageStyle.npsDefault);
                // The new page is registered for undo right after it is created, before its
                // content is written, so the undo entry still covers it if a later step throws.
                UndoManager.PushCreatedPages(new[] { tocPageId }, Strings.Undo_Action("toc"));

                string pageXml;
                provider.App.GetPageContent(tocPageId, out pageXml, PageInfo.piAll, XMLSchema.xs2013);
                var doc = XDocument.Parse(pageXml);
                var root = doc.Root;
                root.SetAttributeValue("name", Strings.Toc_Title);

                var oec = new XElement(OneNs + "OEChildren");
                foreach (var page in pages)
                {
                    string name = OneNoteHelper.GetName(page);
                    string id = OneNoteHelper.GetId(page);
                    // Pages with no name or ID, or for which no hyperlink comes back, are skipped
                    // rather than written as empty or broken links.
                    if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(id))
                        continue;
                    string link;
                    provider.App.GetHyperlinkToObject(id, null, out link);
                    if (string.IsNullOrWhiteSpace(link))
                        continue;
                    // Indent depth is pageLevel minus one, with a floor of zero, so level 1 gets
                    // no indent and level 3 gets two full-width space characters. A missing or
                    // unparseable level counts as 0.
                    int level = 0;
                    int parsedLevel;
                    if (int.TryParse((string)page.Attribute("pageLevel"), out parsedLevel))
                        level = Math.Max(0, parsedLevel - 1);
                    // The link and name are HTML-encoded because they are placed inside the HTML
                    // text of a CDATA run; a raw quote or angle bracket would break the anchor
                    // markup.
                    string linkEncoded = WebUtility.HtmlEncode(link);
                    string nameEncoded = WebUtility.HtmlEncode(name);
                    string indent = new string('　', level);
                    string htmlContent = indent + "<a href=\"" + linkEncoded + "\">" + nameEncoded + "</a>";
                    oec.Add(new XElement(OneNs + "OE",
                        new XElement(OneNs + "T", new XCData(htmlContent))));
                }
                root.Add(new XElement(OneNs + "Outline",
                    new XElement(OneNs + "Position", new XAttribute("x", "36"), new XAttribute("y", "200")),
                    oec));
                provider.App.UpdatePageContent(doc.ToString(SaveOptions.DisableFormatting),
                    DateTime.MinValue, XMLSchema.xs2013, false);
                provider.NavigateTo(tocPageId);
                Logger.Info("TOC page created in section " + sectionId);
                Msg.Info(Strings.Toc_Done);
            }
            catch (Exception ex)
            {
                Logger.Error("GenerateToc failed", ex);
                Msg.Error(Strings.Toc_Error(ex.Message));
            }
        }

        /// <summary>
        /// Moves the current page, with the subpages directly after it, to another section of the
        /// same notebook. It edits the whole notebook hierarchy and snapshots that hierarchy for
        /// undo.
        /// </summary>
        public static void MovePage()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Page_NoPage);
                    return;
                }
                string currentSectionId = provider.GetCurrentSectionId();
                if (string.IsNullOrWhiteSpace(currentSectionId))
                {
                    Msg.Warn(Strings.Page_NoSection);
                    return;
                }
                string currentNotebookId = provider.GetCurrentNotebookId();
                if (string.IsNullOrWhiteSpace(currentNotebookId))
                {
                    Msg.Warn(Strings.Section_NoNotebook);
                    return;
                }

                string notebookXml = provider.GetHierarchyXml(currentNotebookId, HierarchyScope.hsSections);
                var notebookRoot = XDocument.Parse(notebookXml).Root;
                var sections = HierarchyHelper.CollectSections(notebookRoot, "");
                // Section IDs are compared case-insensitively here and below, and the current
                // section is excluded from the choices.
                var targets = sections.Where(s => !string.Equals(s.Id, currentSectionId, StringComparison.OrdinalIgnoreCase)).ToList();

                if (targets.Count == 0)
                {
                    Msg.Info(Strings.Move_NoTarget);
                    return;
                }

                int? chosen = ShowSectionPickerDialog(Strings.Move_Title,
                    targets.Select(s => s.Path).ToList());
                if (!chosen.HasValue) return;

                // The picker returns an index into targets, whose Path list was passed to it in
                // the same order.
                string targetId = targets[chosen.Value].Id;

                // The hierarchy is read again at page scope, because the section-scope read above
                // has no Page elements in it.
                string hierarchyXml = provider.GetHierarchyXml(currentNotebookId, HierarchyScope.hsPages);
                UndoManager.PushHierarchy(currentNotebookId, hierarchyXml, Strings.Undo_Action("movepage"));

                var newDoc = XDocument.Parse(hierarchyXml);
                var pageEl = newDoc.Descendants(OneNs + "Page")
                    .FirstOrDefault(p => string.Equals(OneNoteHelper.GetId(p), pageId, StringComparison.OrdinalIgnoreCase));
                if (pageEl == null)
                {
                    Msg.Error(Strings.Move_Error(Strings.Move_NotFound));
                    return;
                }

                var targetSection = newDoc.Descendants(OneNs + "Section")
                    .FirstOrDefault(s => string.Equals(OneNoteHelper.GetId(s), targetId, StringComparison.OrdinalIgnoreCase));
                if (targetSection == null)
                {
                    Msg.Error(Strings.Move_Error(Strings.Move_NotFound));
                    return;
                }

                // Gathers the page and every consecutive subpage after it, stopping at the first
                // top-level page. For example, in A, A1, A2, B with A current, A, A1 and A2 move.
                var group = new List<XElement> { pageEl };
                var next = pageEl.ElementsAfterSelf(OneNs + "Page").FirstOrDefault();
                while (next != null && IsSubPage(next))
                {
                    group.Add(next);
                    next = next.ElementsAfterSelf(OneNs + "Page").FirstOrDefault();
                }

                foreach (var p in group)
                {
                    // Each moved page gets a fresh lastModifiedTime. It is removed from its old
                    // section and appended to the end of the target section, keeping the group's
                    // order.
                    p.SetAttributeValue("lastModifiedTime",
                        DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                    p.Remove();
                    targetSection.Add(p);
                }

                provider.UpdateHierarchy(newDoc.ToString(SaveOptions.DisableFormatting));
                provider.NavigateTo(pageId);
                Logger.Info("Page " + pageId + " moved to section " + targetId);
                Msg.Info(Strings.Move_Done);
            }
            catch (Exception ex)
            {
                Logger.Error("MovePage failed", ex);
                Msg.Error(Strings.Move_Error(ex.Message));
            }
        }

        /// <summary>
        /// Shows counts for the current page. Every OE with a T child, at any nesting depth, is one
        /// paragraph. A paragraph whose stripped text is blank counts as empty. The no-space count
        /// drops spaces, tabs, CR and LF.
        /// </summary>
        public static void PageStats()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Page_StatsFirst);
                    return;
                }

                var page = provider.GetPage(pageId);
                int totalChars = 0;
                int totalCharsNoSpace = 0;
                int emptyCount = 0;
                int nonEmptyCount = 0;
                int imageCount = 0;
                int attachmentCount = 0;

                var pageXml = XDocument.Parse(provider.GetPageXml(pageId, PageInfo.piAll));
                foreach (var oe in pageXml.Descendants(OneNs + "OE"))
                {
                    var t = oe.Element(OneNs + "T");
                    if (t != null)
                    {
                        string text = PageParser.StripHtml(t.Value);
                        if (string.IsNullOrWhiteSpace(text))
                            emptyCount++;
                        else
                        {
                            nonEmptyCount++;
                            totalChars += text.Length;
                            totalCharsNoSpace += text.Replace(" ", "").Replace("\t", "")
                                .Replace("\n", "").Replace("\r", "").Length;
                        }
                    }
                }
                imageCount = pageXml.Descendants(OneNs + "Image").Count();
                // Attachments are the sum of InsertedFile and LinkedNote elements anywhere in the
                // page.
                attachmentCount = pageXml.Descendants(OneNs + "InsertedFile").Count()
                                  + pageXml.Descendants(OneNs + "LinkedNote").Count();

                var sb = new StringBuilder();
                sb.AppendLine(Strings.Page_StatsPageTitle + page.Title);
                sb.AppendLine(Strings.Page_StatsPageId + page.PageId);
                sb.AppendLine();
                sb.AppendLine(Strings.Page_StatsTotalPara + (nonEmptyCount + emptyCount));
                sb.AppendLine(Strings.Page_StatsNonEmpty + nonEmptyCount);
                sb.AppendLine(Strings.Page_StatsEmpty + emptyCount);
                sb.AppendLine(Strings.Page_StatsChars + totalChars);
                sb.AppendLine(Strings.Page_StatsCharsNoSpace + totalCharsNoSpace);
                sb.AppendLine(Strings.Page_StatsImages + imageCount);
                sb.AppendLine(Strings.Page_StatsAttachments + attachmentCount);

                Msg.Info(sb.ToString(), Strings.Page_StatsTitle);
                Logger.Info("Page stats displayed for " + pageId);
            }
            catch (Exception ex)
            {
                Logger.Error("PageStats failed", ex);
                Msg.Error(Strings.Page_StatsError(ex.Message));
            }
        }

        /// <summary>
        /// A page counts as a subpage if isSubPage is "true" (any case) or pageLevel parses to a
        /// number above one, since OneNote gives top-level pages level 1. A missing or unparseable
        /// level counts as top level.
        /// </summary>
        private static bool IsSubPage(XElement page)
        {
            if (string.Equals((string)page.Attribute("isSubPage"), "true", StringComparison.OrdinalIgnoreCase))
                return true;
            int level;
            return int.TryParse((string)page.Attribute("pageLevel"), out level) && level > 1;
        }

        /// <summary>
        /// A paragraph is treated as a heading when its quickStyleIndex attribute is exactly "1" or
        /// "2"; a missing attribute is not a heading.
        /// </summary>
        private static bool IsHeading(XElement oe)
        {
            string styleIndex = (string)oe.Attribute("quickStyleIndex");
            return styleIndex == "1" || styleIndex == "2";
        }

        /// <summary>
        /// Groups pages into blocks of a top-level page plus the subpages that follow it. For
        /// example, A, A1, B, B1, B2, C becomes [A, A1], [B, B1, B2], [C]. A subpage that comes
        /// first, with no block before it, starts its own block.
        /// </summary>
        private static List<List<XElement>> BuildPageBlocks(List<XElement> pages)
        {
            var blocks = new List<List<XElement>>();
            foreach (var page in pages)
            {
                if (IsSubPage(page) && blocks.Count > 0)
                    blocks[blocks.Count - 1].Add(page);
                else
                    blocks.Add(new List<XElement> { page });
            }
            return blocks;
        }

        /// <summary>
        /// Builds a hierarchy Page element with the ID, the name (or newName when given) and the
        /// current UTC time as lastModifiedTime. pageLevel and isSubPage are copied only when
        /// present and not blank; no other attribute or child is carried over.
        /// </summary>
        private static XElement CopyPage(XElement page, string newName = null)
        {
            var copy = new XElement(OneNs + "Page",
                new XAttribute("ID", OneNoteHelper.GetId(page)),
                new XAttribute("name", newName ?? OneNoteHelper.GetName(page)),
                new XAttribute("lastModifiedTime", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)));
            string pageLevel = (string)page.Attribute("pageLevel");
            if (!string.IsNullOrWhiteSpace(pageLevel))
                copy.SetAttributeValue("pageLevel", pageLevel);
            string isSubPage = (string)page.Attribute("isSubPage");
            if (!string.IsNullOrWhiteSpace(isSubPage))
                copy.SetAttributeValue("isSubPage", isSubPage);
            return copy;
        }

        private static DateTime ParseLastModified(XElement root)
        {
            DateTime value;
            if (!DateTime.TryParse(root?.Attribute("lastModifiedTime")?.Value, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out value))
                return DateTime.MinValue;
            return value;
        }

        /// <summary>
        /// Returns the y for the next outline: the lowest bottom edge among positioned outlines
        /// plus 40. A missing or non-positive height counts as 80. For example, outlines at y=120
        /// with height 300 and at y=50 with no size have bottoms 420 and 130, so the result is 460.
        /// Outlines without a usable y are ignored, and with none at all the result is 200.
        /// </summary>
        private static double CalculateNextOutlineY(XDocument pageDoc)
        {
            double maxBottom = 0;
            bool found = false;
            foreach (var outline in pageDoc.Descendants(OneNs + "Outline"))
            {
                var pos = outline.Element(OneNs + "Position");
                if (pos == null) continue;
                double y = ParseDouble((string)pos.Attribute("y"), double.NaN);
                if (double.IsNaN(y)) continue;
                double height = ParseDouble(outline.Element(OneNs + "Size")?.Attribute("height")?.Value, double.NaN);
                if (double.IsNaN(height) || height <= 0)
                    height = 80;
                double bottom = y + height;
                if (!found || bottom > maxBottom)
                {
                    maxBottom = bottom;
                    found = true;
                }
            }
            return found ? maxBottom + 40 : 200;
        }

        /// <summary>
        /// Parses with the invariant culture and the Float number style, so "12.5" works whatever
        /// the system locale, and a thousands separator is rejected. Null or unparseable text
        /// returns defaultValue.
        /// </summary>
        private static double ParseDouble(string value, double defaultValue)
        {
            double result;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return defaultValue;
            return result;
        }

        /// <summary>
        /// Writes at most three decimals with the invariant culture, so 460 becomes "460" and
        /// 12.34567 becomes "12.346", never using a comma decimal separator.
        /// </summary>
        private static string FormatDouble(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Shows a checkbox per item, all checked at first, and returns the checked indices in list
        /// order. It returns null when the dialog is cancelled or nothing is checked, so callers
        /// need only a null-or-count check.
        /// </summary>
        private static List<int> ShowMultiSelectDialog(string title, List<string> items)
        {
            var result = new List<int>();
            using (var form = new Form
            {
                Text = title,
                ClientSize = new Size(420, 400),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                StartPosition = FormStartPosition.CenterParent
            })
            {
                var okButton = new Button { Text = Strings.OK, DialogResult = DialogResult.OK, Width = 80, Height = 30 };
                var cancelButton = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Width = 80, Height = 30 };
                var buttonPanel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    Height = 40,
                    FlowDirection = FlowDirection.RightToLeft,
                    Padding = new Padding(8, 4, 8, 4)
                };
                // With RightToLeft flow, Cancel is added first so it sits at the far right, with
                // OK to its left.
                buttonPanel.Controls.Add(cancelButton);
                buttonPanel.Controls.Add(okButton);
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                var listPanel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoScroll = true,
                    Padding = new Padding(8),
                    FlowDirection = FlowDirection.TopDown,
                    WrapContents = false
                };
                var checkBoxes = new List<CheckBox>();
                foreach (var item in items)
                {
                    var checkBox = new CheckBox { Text = item, AutoSize = true, Checked = true };
                    checkBoxes.Add(checkBox);
                    listPanel.Controls.Add(checkBox);
                }
                // The fill panel is added before the bottom-docked button panel; WinForms docks
                // later-added controls first, so the buttons take their strip and the list fills
                // the rest.
                form.Controls.Add(listPanel);
                form.Controls.Add(buttonPanel);

                Msg.ShowDialog(form);
                if (form.DialogResult == DialogResult.OK)
                {
                    for (int i = 0; i < checkBoxes.Count; i++)
                    {
                        if (checkBoxes[i].Checked)
                            result.Add(i);
                    }
                }
            }
            return result.Count > 0 ? result : null;
        }

        /// <summary>
        /// Shows a single-choice list with the first entry preselected. It returns the selected
        /// index only when OK is clicked; closing or cancelling leaves the result null.
        /// </summary>
        private static int? ShowSectionPickerDialog(string title, List<string> items)
        {
            int? result = null;
            using (var form = new Form
            {
                Text = title,
                ClientSize = new Size(420, 360),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                StartPosition = FormStartPosition.CenterParent
            })
            {
                var list = new ListBox { Dock = DockStyle.Fill, Top = 8, Left = 8 };
                foreach (var item in items)
                    list.Items.Add(item);
                list.SelectedIndex = 0;

                var okButton = new Button { Text = Strings.OK, DialogResult = DialogResult.OK, Width = 80, Height = 30 };
                var cancelButton = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Width = 80, Height = 30 };
                // The index is captured in OK's Click handler, while the list still exists,
                // instead of being read after the using block has disposed the form.
                okButton.Click += (s, e) => { result = list.SelectedIndex; };

                var buttonPanel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    Height = 40,
                    FlowDirection = FlowDirection.RightToLeft,
                    Padding = new Padding(8, 4, 8, 4)
                };
                buttonPanel.Controls.Add(cancelButton);
                buttonPanel.Controls.Add(okButton);
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.Controls.Add(list);
                form.Controls.Add(buttonPanel);

                Msg.ShowDialog(form);
            }
            return result;
        }
    }
}

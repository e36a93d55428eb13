/*
 * Section commands for the current notebook and the current section. The sorting, numbering and
 * colour commands share one path: GetNotebookSections reads the notebook's hierarchy down to
 * sections, the unchanged XML is pushed to the undo stack, a HierarchyHelper call builds the
 * changed hierarchy, and UpdateHierarchy writes it back. The statistics command instead reads
 * every page of the current section and counts text characters and images. Each command catches
 * its own exceptions, logging them and showing an error, and returns early without writing when a
 * precondition fails.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;

namespace OneNoteGardeBex.Features
{
    public static class SectionManageCommand
    {
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";

        public static void SortSectionsAscending()
        {
            SortSections(true);
        }

        public static void SortSectionsDescending()
        {
            SortSections(false);
        }

        /// <summary>
        /// Both public sort commands use this method; the flag only selects the direction passed to
        /// SortSectionsInContainer.
        /// </summary>
        private static void SortSections(bool ascending)
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string notebookId;
                string xml;
                XElement root = GetNotebookSections(provider, out notebookId, out xml);
                // A null root means GetNotebookSections has already told the user why, so nothing
                // more is shown here.
                if (root == null) return;
                // Descendants counts sections at any depth, including those inside section groups,
                // so two sections in different groups pass this check.
                if (root.Descendants(OneNs + "Section").Count() < 2)
                {
                    Msg.Info(Strings.Section_NeedTwoSections);
                    return;
                }

                // The snapshot is the same XML the sort starts from, pushed before the update so
                // the old order can be restored.
                UndoManager.PushHierarchy(notebookId, xml, Strings.Undo_Action("sortsections"));
                var sorted = HierarchyHelper.SortSectionsInContainer(root, ascending);
                provider.UpdateHierarchy(sorted.ToString(SaveOptions.DisableFormatting));
                Logger.Info("Sections sorted " + (ascending ? "ascending" : "descending") + " in notebook " + notebookId);
                Msg.Info(Strings.Section_SortDone);
            }
            catch (Exception ex)
            {
                Logger.Error("SortSections failed", ex);
                Msg.Error(Strings.Section_SortError(ex.Message));
            }
        }

        public static void NumberSections()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string notebookId;
                string xml;
                XElement root = GetNotebookSections(provider, out notebookId, out xml);
                if (root == null) return;
                // Declining the confirmation returns before anything is pushed to undo or written.
                if (!Msg.Confirm(Strings.Section_NumberConfirm(root.Descendants(OneNs + "Section").Count())))
                    return;

                UndoManager.PushHierarchy(notebookId, xml, Strings.Undo_Action("numbersections"));
                var numbered = HierarchyHelper.NumberSectionsInContainer(root);
                provider.UpdateHierarchy(numbered.ToString(SaveOptions.DisableFormatting));
                Logger.Info("Sections numbered in notebook " + notebookId);
                Msg.Info(Strings.Section_NumberDone);
            }
            catch (Exception ex)
            {
                Logger.Error("NumberSections failed", ex);
                Msg.Error(Strings.Section_NumberError(ex.Message));
            }
        }

        public static void SectionColor()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                // The colour applies to the current section; without one the user is warned before
                // the colour dialog opens.
                string sectionId = provider.GetCurrentSectionId();
                if (string.IsNullOrWhiteSpace(sectionId))
                {
                    Msg.Warn(Strings.Section_ColorFirst);
                    return;
                }

                string colorHex;
                using (var dlg = new ColorDialog())
                {
                    // Any result other than OK, such as closing the dialog, leaves the hierarchy
                    // untouched.
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;
                    // Builds a six-digit hex colour from the red, green and blue channels, leaving
                    // out alpha: R 255, G 128, B 0 gives #FF8000.
                    colorHex = string.Format("#{0:X2}{1:X2}{2:X2}", dlg.Color.R, dlg.Color.G, dlg.Color.B);
                }

                string notebookId;
                string xml;
                XElement root = GetNotebookSections(provider, out notebookId, out xml);
                if (root == null) return;
                // The whole notebook hierarchy is snapshotted, as for sorting, even though only
                // one section's colour changes.
                UndoManager.PushHierarchy(notebookId, xml, Strings.Undo_Action("sectioncolor"));
                var changed = HierarchyHelper.ChangeSectionColor(root, sectionId, colorHex);
                provider.UpdateHierarchy(changed.ToString(SaveOptions.DisableFormatting));
                Logger.Info("Section " + sectionId + " colour set to " + colorHex);
            }
            catch (Exception ex)
            {
                Logger.Error("SectionColor failed", ex);
                Msg.Error(Strings.Section_ColorError(ex.Message));
            }
        }

        public static void SectionStats()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                string sectionId = provider.GetCurrentSectionId();
                if (string.IsNullOrWhiteSpace(sectionId))
                {
                    Msg.Warn(Strings.Section_StatsFirst);
                    return;
                }

                var pages = provider.GetSectionPages(sectionId);
                int chars = 0;
                int images = 0;
                foreach (var page in pages)
                {
                    // Each page is fetched separately with piAll, so the cost grows with the
                    // number of pages in the section.
                    var pageXml = XDocument.Parse(provider.GetPageXml(OneNoteHelper.GetId(page), PageInfo.piAll));
                    // Characters are counted on the visible text after StripHtml, so markup does
                    // not count: a T value of <b>a&amp;b</b> counts as 3.
                    chars += pageXml.Descendants(OneNs + "T").Sum(t => PageParser.StripHtml(t.Value).Length);
                    images += pageXml.Descendants(OneNs + "Image").Count();
                }

                var sb = new StringBuilder();
                sb.AppendLine(Strings.Section_StatsPages(pages.Count));
                sb.AppendLine(Strings.Section_StatsChars(chars));
                sb.AppendLine(Strings.Section_StatsImages(images));
                Msg.Info(sb.ToString(), Strings.Section_StatsTitle);
                Logger.Info("Section stats displayed for " + sectionId);
            }
            catch (Exception ex)
            {
                Logger.Error("SectionStats failed", ex);
                Msg.Error(Strings.Section_StatsError(ex.Message));
            }
        }

        /// <summary>
        /// The current notebook's hierarchy down to sections, or null after telling the user that
        /// there is no current notebook or no section in it.
        /// </summary>
        private static XElement GetNotebookSections(OneNoteProvider provider, out string notebookId, out string xml)
        {
            // xml is set to null first so the out parameter has a value on the early return when
            // there is no current notebook.
            xml = null;
            notebookId = provider.GetCurrentNotebookId();
            if (string.IsNullOrWhiteSpace(notebookId))
            {
                Msg.Warn(Strings.Section_NoNotebook);
                return null;
            }
            xml = provider.GetHierarchyXml(notebookId, HierarchyScope.hsSections);
            var root = XDocument.Parse(xml).Root;
            // An empty notebook, or XML without a root, ends the command here with an information
            // message rather than an error.
            if (root == null || !root.Descendants(OneNs + "Section").Any())
            {
                Msg.Info(Strings.Section_NoSections);
                return null;
            }
            return root;
        }
    }
}

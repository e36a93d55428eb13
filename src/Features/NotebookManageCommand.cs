/*
 * Notebook-level commands that each get a provider, work on the OneNote hierarchy and report the
 * outcome in a message box, logging and showing any exception instead of letting it escape.
 * Sorting saves the notebook-scope hierarchy XML to the undo stack, reorders the notebook elements
 * and writes the result back through UpdateHierarchy. The statistics command reads each notebook's
 * hierarchy down to pages on a worker thread behind a progress dialog, counting Section and Page
 * elements. It shows the summary only when the scan ran to the end without cancellation or error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;

namespace OneNoteGardeBex.Features
{
    public static class NotebookManageCommand
    {
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";

        public static void SortNotebooks()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            // GetProvider has already logged the problem and told the user when it returns null,
            // so the command just stops.
            if (provider == null) return;
            try
            {
                var notebooks = provider.GetAllNotebooks();
                // With zero or one notebook there is no order to change, so nothing is pushed to
                // undo or written.
                if (notebooks.Count < 2)
                {
                    Msg.Info(Strings.Notebook_NeedTwo);
                    return;
                }

                // The snapshot is pushed before UpdateHierarchy so the previous notebook order can
                // be restored; its empty id matches the empty parent id passed to
                // BuildHierarchyChange.
                UndoManager.PushHierarchy(string.Empty, provider.GetHierarchyXml(null, HierarchyScope.hsNotebooks), Strings.Undo_Action("sortnotebooks"));
                var sorted = OneNoteHelper.SortElementsByName(notebooks, true);
                var change = OneNoteHelper.BuildHierarchyChange(string.Empty, sorted);
                provider.UpdateHierarchy(change.ToString(SaveOptions.DisableFormatting));
                Logger.Info("Notebooks sorted");
                Msg.Info(Strings.Notebook_SortDone);
            }
            catch (Exception ex)
            {
                Logger.Error("SortNotebooks failed", ex);
                Msg.Error(Strings.Notebook_SortError(ex.Message));
            }
        }

        public static void NotebookStats()
        {
            OneNoteProvider provider = ProviderFactory.GetProvider();
            if (provider == null) return;
            try
            {
                var notebooks = provider.GetAllNotebooks();
                var lines = new List<string>();
                int totalSections = 0;
                int totalPages = 0;
                bool finished = false;
                Exception failure = null;

                // The scan runs on a worker thread while the progress dialog is up; closing the
                // dialog cancels it between notebooks.
                using (var dlg = new ProgressDialog(Strings.Notebook_StatsTitle, Strings.Processing))
                {
                    var token = dlg.Token;
                    dlg.Shown += (s, e) => Task.Run(() =>
                    {
                        try
                        {
                            // The token is checked before each notebook, so cancelling stops the
                            // scan between notebooks but not during one.
                            for (int i = 0; i < notebooks.Count && !token.IsCancellationRequested; i++)
                            {
                                string name = OneNoteHelper.GetName(notebooks[i]);
                                dlg.SetMessage(Strings.Notebook_StatsProgress(name));
                                // Progress is the share of notebooks already done: with 4
                                // notebooks it reads 0, 25, 50 and 75, and the dialog closes
                                // instead of showing 100.
                                dlg.SetProgress(i * 100 / notebooks.Count);
                                var root = XDocument.Parse(provider.GetHierarchyXml(OneNoteHelper.GetId(notebooks[i]), HierarchyScope.hsPages)).Root;
                                int sections = root.Descendants(OneNs + "Section").Count();
                                int pages = root.Descendants(OneNs + "Page").Count();
                                totalSections += sections;
                                totalPages += pages;
                                lines.Add(Strings.Notebook_StatsLine(name, sections, pages));
                            }
                            // A cancel that arrives after the last notebook still counts as not
                            // finished, so no summary appears.
                            finished = !token.IsCancellationRequested;
                        }
                        catch (Exception ex)
                        {
                            failure = ex;
                        }
                        // Closing the dialog is what cancels the token, so the worker closes the
                        // dialog itself only after a normal end or a failure, marshalling the call
                        // to the dialog's thread.
                        if (!token.IsCancellationRequested)
                            dlg.BeginInvoke(new Action(dlg.Close));
                    });
                    Msg.ShowDialog(dlg);
                }

                // An exception caught on the worker is rethrown here, on the calling thread, so
                // the catch below logs it and shows the error message.
                if (failure != null) throw failure;
                if (!finished) return;

                var sb = new StringBuilder();
                sb.AppendLine(Strings.Notebook_StatsTotal(notebooks.Count));
                sb.AppendLine(Strings.Notebook_StatsSections(totalSections));
                sb.AppendLine(Strings.Notebook_StatsPages(totalPages));
                sb.AppendLine();
                foreach (var line in lines) sb.AppendLine(line);
                Msg.Info(sb.ToString(), Strings.Notebook_StatsTitle);
                Logger.Info("Notebook stats displayed");
            }
            catch (Exception ex)
            {
                Logger.Error("NotebookStats failed", ex);
                Msg.Error(Strings.Notebook_StatsError(ex.Message));
            }
        }
    }
}

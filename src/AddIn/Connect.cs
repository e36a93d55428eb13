/*
 * Connects the add-in to OneNote through the COM extensibility and ribbon callback interfaces. The
 * static constructor records the folder the assembly was loaded from and hooks assembly resolution
 * so that dependent DLLs placed beside the add-in can load. OnConnection stores OneNote's
 * application object, initializes logging, writes the per-user LoadBehavior value and starts the
 * UI thread; OnDisconnection stops that thread and then releases the COM reference. The ribbon
 * callbacks serve the embedded CustomUI XML, PNG icons looked up from control ids, text from
 * Strings and the enabled state, and each button handler posts a command delegate to UiThread.
 * RibbonState keeps the IRibbonUI handed over at load and offers static methods to refresh the
 * whole ribbon or a single control.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using Extensibility;
using Microsoft.Office.Core;
using OneNoteGardeBex.Features;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;

namespace OneNoteGardeBex.AddIn
{
    /// <summary>
    /// COM add-in entry point. OneNote discovers the add-in via its registered ProgId and calls
    /// OnConnection, then queries GetCustomUI to draw the ribbon.
    /// </summary>
    [ComVisible(true)]
    [Guid("A1B2C3D4-E5F6-7890-ABCD-EF1234567890")]
    [ProgId("OneNoteGardeBex.Connect")]
    public class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Returned by GetCustomUI whenever the embedded ribbon cannot be read: a valid customUI
        /// root with no children, so no tab or controls are defined but OneNote still receives
        /// well-formed XML.
        /// </summary>
        private const string EmptyRibbonXml =
            "<customUI xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\"></customUI>";

        /// <summary>
        /// Must match the logical name of the embedded resource exactly; if it does not,
        /// GetManifestResourceStream returns null and GetCustomUI falls back to EmptyRibbonXml.
        /// </summary>
        private const string RibbonResourceName = "OneNoteGardeBex.Ribbon.CustomUI.xml";

        /// <summary>
        /// Written by both the constructor and OnConnection, so the most recently created or
        /// connected instance wins; OnDisconnection clears it only when it still points at the
        /// disconnecting instance.
        /// </summary>
        private static Connect _instance;

        // Folder the add-in was loaded from; dependent DLLs are resolved from here.
        private static string _addInDirectory;

        /// <summary>
        /// Runs once, before the first instance is constructed, so the resolve handler is already
        /// in place when OnConnection first touches types from dependent assemblies.
        /// </summary>
        static Connect()
        {
            _addInDirectory = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);
            // Registered for the whole AppDomain and never removed; the default probing looks
            // under the host process's application base, not the add-in folder.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        public Connect()
        {
            _instance = this;
        }

        /// <summary>The currently connected add-in instance.</summary>
        public static Connect Instance
        {
            get { return _instance; }
        }

        /// <summary>Current OneNoteApp COM reference; set during OnConnection.</summary>
        public object OneNoteApp { get; private set; }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                var name = new AssemblyName(args.Name);
                var candidate = Path.Combine(_addInDirectory, name.Name + ".dll");
                if (File.Exists(candidate))
                {
                    return Assembly.LoadFrom(candidate);
                }
            }
            catch
            {
                // Fall through to default resolution.
            }
            return null;
        }

        /// <summary>Called when OneNote loads the add-in. Bootstraps feature modules.</summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // The whole body is guarded so that no exception escapes back to OneNote; if logging
            // itself is what failed, the nested try in the catch swallows that too.
            try
            {
                // Re-asserts this object as the current instance in case another one was
                // constructed after it.
                _instance = this;
                OneNoteApp = application;
                Logger.Initialize();
                Logger.Info("OneNote简整 connected (" + connectMode + ")");

                // Persist LoadBehavior=3 so OneNote loads this add-in on every startup.
                try
                {
                    // Registry.SetValue creates the key if it is missing; the value is written
                    // under HKEY_CURRENT_USER, so it affects only the current user.
                    Registry.SetValue(
                        @"HKEY_CURRENT_USER\Software\Microsoft\Office\OneNote\AddIns\OneNoteGardeBex.Connect",
                        "LoadBehavior", 3, RegistryValueKind.DWord);
                }
                catch
                {
                    // Best-effort: a missing/denied key must not break the add-in.
                }

                // Started last, after logging is ready, because the ribbon button handlers below
                // post their work to this thread.
                UiThread.EnsureStarted();
            }
            catch (Exception ex)
            {
                try { Logger.Error("OnConnection failed", ex); } catch { }
            }
        }

        /// <summary>
        /// Required by IDTExtensibility2 but intentionally empty; all setup happens in
        /// OnConnection.
        /// </summary>
        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>
        /// Stops the UI thread first, then releases the COM reference in the finally block so the
        /// release and clearing run even when Shutdown throws.
        /// </summary>
        public void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            try
            {
                UiThread.Shutdown();
            }
            catch (Exception ex)
            {
                try { Logger.Error("OnDisconnection cleanup failed", ex); } catch { }
            }
            finally
            {
                // Release OneNote COM reference
                try
                {
                    // Marshal.ReleaseComObject throws for objects that are not runtime callable
                    // wrappers, hence the IsComObject check; once released, the wrapper can no
                    // longer be used by anything still holding it.
                    if (OneNoteApp != null && Marshal.IsComObject(OneNoteApp))
                    {
                        Marshal.ReleaseComObject(OneNoteApp);
                    }
                }
                catch { }

                // Clear references
                OneNoteApp = null;
                // Guards against clearing a newer instance that has already replaced this one.
                if (ReferenceEquals(_instance, this))
                    _instance = null;

                // Force cleanup of remaining COM references.
                GC.Collect();
                // Collecting and then waiting for finalizers lets any unreferenced COM wrappers
                // still pending release their references before OneNote finishes unloading.
                GC.WaitForPendingFinalizers();

                try { Logger.Info("OneNote简整 disconnected (" + removeMode + ")"); } catch { }
            }
        }

        /// <summary>Reads the embedded CustomUI ribbon XML so OneNote can build the tab.</summary>
        public string GetCustomUI(string ribbonId)
        {
            // The ribbonId argument is ignored, so the same XML is returned for every ribbon
            // OneNote asks about.
            try
            {
                using (var stream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(RibbonResourceName))
                {
                    // A null stream means no resource with that exact name is embedded in the
                    // assembly.
                    if (stream == null)
                    {
                        Logger.Warn("Ribbon resource not found: " + RibbonResourceName);
                        return EmptyRibbonXml;
                    }
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetCustomUI failed", ex);
                return EmptyRibbonXml;
            }
        }

        /// <summary>OneNote hands us its IRibbonUI once the tab is parsed; keep it for Invalidate calls.</summary>
        public void OnRibbonLoad(IRibbonUI ribbonUI)
        {
            // Until this runs, RibbonState.RibbonUI is null and every RibbonState invalidate call
            // does nothing.
            RibbonState.RibbonUI = ribbonUI;
        }

        /// <summary>Resolves a button icon from the embedded PNG assets.</summary>
        public IStream GetImage(IRibbonControl control)
        {
            try
            {
                // A null control gives a null id, which MapControlToIcon maps to null, so no image
                // is returned.
                var iconName = MapControlToIcon(control?.Id);
                if (string.IsNullOrEmpty(iconName))
                {
                    return null;
                }
                var assembly = Assembly.GetExecutingAssembly();
                // For example, btnPageSortAsc maps to SortAsc, giving
                // "OneNoteGardeBex.Ribbon.Icons.SortAsc.png".
                var resourceName = "OneNoteGardeBex.Ribbon.Icons." + iconName + ".png";
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        Logger.Warn("Icon resource not found: " + resourceName);
                        return null;
                    }
                    // The buffer is sized from the resource stream's Length and filled in a single
                    // Read call.
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    // Wrap the bytes in a COM stream for OneNote.
                    return SHCreateMemStream(bytes, (uint)bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetImage failed for: " + (control?.Id ?? "<null>"), ex);
                return null;
            }
        }

        /// <summary>
        /// SHCreateMemStream copies the supplied bytes into a new memory stream; SizeParamIndex = 1
        /// tells the marshaler that cbInit carries the array length.
        /// </summary>
        [DllImport("shlwapi.dll")]
        private static extern IStream SHCreateMemStream(
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
            byte[] pInit,
            uint cbInit);

        /// <summary>Ribbon labels are sourced from the i18n layer.</summary>
        public string GetLabel(IRibbonControl control)
        {
            // The id is passed through unchanged, including null, and Strings decides the text.
            return Strings.RibbonLabel(control?.Id);
        }

        /// <summary>
        /// Office calls this again only after the control or the ribbon is invalidated, which is
        /// why RibbonState.InvalidateControl exists. A null control yields a null id, which is not
        /// "btnUndo", so the result is true; for btnUndo the result follows UndoManager.CanUndo.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            // Only btnUndo is dynamic; everything else is always available.
            return control?.Id != "btnUndo" || UndoManager.CanUndo;
        }

        public string GetScreentip(IRibbonControl control)
        {
            return Strings.RibbonScreentip(control?.Id);
        }

        public string GetSupertip(IRibbonControl control)
        {
            return Strings.RibbonSupertip(control?.Id);
        }

        /// <summary>Maps a ribbon control id to its icon resource name (excluding extension).</summary>
        private static string MapControlToIcon(string controlId)
        {
            // Several ids share an icon: btnPageMove reuses Merge, btnRestoreTodos and btnUndo
            // both use Undo, and btnExportTodos and btnBatchExport both use Export. Any id not
            // listed returns null, and GetImage then supplies no image.
            switch (controlId)
            {
                case "btnPageSortAsc": return "SortAsc";
                case "btnPageSortDesc": return "SortDesc";
                case "btnPagePinTop": return "PinTop";
                case "btnPagePinBottom": return "PinBot";
                case "btnPageNumber": return "Number";
                case "btnPageMerge": return "Merge";
                case "btnPageSplit": return "Split";
                case "btnPageRename": return "Rename";
                case "btnPageStats": return "Stats";
                case "btnPageToc": return "Notebook";
                case "btnPageMove": return "Merge";
                case "btnSectionSortAsc": return "SortAsc";
                case "btnSectionSortDesc": return "SortDesc";
                case "btnSectionNumber": return "Number";
                case "btnSectionColor": return "Color";
                case "btnSectionStats": return "Stats";
                case "btnNotebookSort": return "Notebook";
                case "btnNotebookStats": return "Stats";
                case "btnFindReplace": return "Find";
                case "btnSectionFindReplace": return "Find";
                case "btnCleanEmpty": return "Clean";
                case "btnCaseConvert": return "Case";
                case "btnInsertPinyin": return "Pinyin";
                case "btnInsertHr": return "HRule";
                case "btnInsertCalendar": return "Cal";
                case "btnInsertDateTime": return "Time";
                case "btnCompleteTodos": return "Done";
                case "btnRestoreTodos": return "Undo";
                case "btnHideCompleted": return "Hide";
                case "btnShowCompleted": return "Show";
                case "btnExportTodos": return "Export";
                case "btnExportPdf": return "Pdf";
                case "btnExportWord": return "Word";
                case "btnExportHtml": return "Html";
                case "btnExportImage": return "Image";
                case "btnBatchImport": return "Import";
                case "btnBatchExport": return "Export";
                case "btnBatchBackup": return "Backup";
                case "btnSectionSize": return "Size";
                case "btnUndo": return "Undo";
                default: return null;
            }
        }

        /*
         * Every handler is dispatched to the dedicated UI thread (UiThread) rather than run on
         * the ribbon-callback thread.
         */

        // ---------- Page management ----------
        public void OnPageSortAsc(IRibbonControl c) { UiThread.Post(PageManageCommand.SortPagesAscending); }
        /// <summary>
        /// Each handler ignores its control argument and passes a static method group that
        /// UiThread.Post runs on its own thread.
        /// </summary>
        public void OnPageSortDesc(IRibbonControl c) { UiThread.Post(PageManageCommand.SortPagesDescending); }
        public void OnPagePinTop(IRibbonControl c) { UiThread.Post(PageManageCommand.PinPageTop); }
        public void OnPagePinBottom(IRibbonControl c) { UiThread.Post(PageManageCommand.PinPageBottom); }
        public void OnPageNumber(IRibbonControl c) { UiThread.Post(PageManageCommand.NumberPages); }
        public void OnPageMerge(IRibbonControl c) { UiThread.Post(PageManageCommand.MergePages); }
        public void OnPageSplit(IRibbonControl c) { UiThread.Post(PageManageCommand.SplitPage); }
        public void OnPageRename(IRibbonControl c) { UiThread.Post(PageManageCommand.RenamePages); }
        public void OnPageStats(IRibbonControl c) { UiThread.Post(PageManageCommand.PageStats); }
        public void OnPageToc(IRibbonControl c) { UiThread.Post(PageManageCommand.GenerateToc); }
        public void OnPageMove(IRibbonControl c) { UiThread.Post(PageManageCommand.MovePage); }

        // ---------- Section management ----------
        public void OnSectionSortAsc(IRibbonControl c) { UiThread.Post(SectionManageCommand.SortSectionsAscending); }
        public void OnSectionSortDesc(IRibbonControl c) { UiThread.Post(SectionManageCommand.SortSectionsDescending); }
        public void OnSectionNumber(IRibbonControl c) { UiThread.Post(SectionManageCommand.NumberSections); }
        public void OnSectionColor(IRibbonControl c) { UiThread.Post(SectionManageCommand.SectionColor); }
        public void OnSectionStats(IRibbonControl c) { UiThread.Post(SectionManageCommand.SectionStats); }

        // ---------- Notebook management ----------
        public void OnNotebookSort(IRibbonControl c) { UiThread.Post(NotebookManageCommand.SortNotebooks); }
        public void OnNotebookStats(IRibbonControl c) { UiThread.Post(NotebookManageCommand.NotebookStats); }

        // ---------- Editing enhancements ----------
        public void OnFindReplace(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.FindReplace); }
        public void OnSectionFindReplace(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.SectionFindReplace); }
        public void OnCleanEmpty(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.CleanEmptyParagraphs); }
        public void OnCaseConvert(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.CaseConvert); }
        public void OnInsertPinyin(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.InsertPinyin); }
        public void OnInsertHr(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.InsertHorizontalRule); }
        public void OnInsertCalendar(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.InsertCalendar); }
        public void OnInsertDateTime(IRibbonControl c) { UiThread.Post(EditEnhanceCommand.InsertDateTime); }

        // ---------- Todo / tags ----------
        public void OnCompleteTodos(IRibbonControl c) { UiThread.Post(TodoTagCommand.CompleteTodos); }
        public void OnRestoreTodos(IRibbonControl c) { UiThread.Post(TodoTagCommand.RestoreTodos); }
        public void OnHideCompleted(IRibbonControl c) { UiThread.Post(TodoTagCommand.HideCompleted); }
        public void OnShowCompleted(IRibbonControl c) { UiThread.Post(TodoTagCommand.ShowCompleted); }
        public void OnExportTodos(IRibbonControl c) { UiThread.Post(TodoTagCommand.ExportTodos); }

        // ---------- Export ----------
        public void OnExportPdf(IRibbonControl c) { UiThread.Post(ExportCommand.ExportPdf); }
        public void OnExportWord(IRibbonControl c) { UiThread.Post(ExportCommand.ExportWord); }
        public void OnExportHtml(IRibbonControl c) { UiThread.Post(ExportCommand.ExportHtml); }
        public void OnExportImage(IRibbonControl c) { UiThread.Post(ExportCommand.ExportImage); }

        // ---------- Batch tools ----------
        public void OnBatchImport(IRibbonControl c) { UiThread.Post(BatchToolCommand.BatchImport); }
        public void OnBatchExport(IRibbonControl c) { UiThread.Post(BatchToolCommand.BatchExport); }
        public void OnBatchBackup(IRibbonControl c) { UiThread.Post(BatchToolCommand.BatchBackup); }
        public void OnSectionSize(IRibbonControl c) { UiThread.Post(BatchToolCommand.SectionSize); }
        /// <summary>
        /// Undo is the only handler that posts a private method of this class rather than a feature
        /// command.
        /// </summary>
        public void OnUndo(IRibbonControl c) { UiThread.Post(UndoCommand); }

        /// <summary>
        /// Runs on the UI thread, so the Msg dialogs appear there. CanUndo is checked first so that
        /// an empty history shows Undo_Empty without creating a provider. A fresh OneNoteProvider
        /// is built for each undo; TryUndo reports the undone feature name for the success message,
        /// a false result shows Undo_Failed with Strings.Processing as the reason, and any
        /// exception is logged and shown with its message.
        /// </summary>
        private static void UndoCommand()
        {
            try
            {
                if (!UndoManager.CanUndo)
                {
                    Msg.Info(Strings.Undo_Empty);
                    return;
                }
                var provider = new OneNoteProvider();
                string feature;
                if (UndoManager.TryUndo(provider, out feature))
                {
                    Msg.Info(Strings.Undo_Done(feature));
                }
                else
                {
                    Msg.Error(Strings.Undo_Failed(Strings.Processing));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Undo failed", ex);
                Msg.Error(Strings.Undo_Failed(ex.Message));
            }
        }
    }

    /// <summary>
    /// Static holder for the ribbon object received in OnRibbonLoad, so code outside Connect can
    /// ask OneNote to re-query the callbacks.
    /// </summary>
    internal static class RibbonState
    {
        public static IRibbonUI RibbonUI { get; set; }

        public static void InvalidateRibbon()
        {
            // Unlike InvalidateControl, this call is not wrapped in a try, so exceptions from
            // Invalidate reach the caller.
            RibbonUI?.Invalidate();
        }

        public static void InvalidateControl(string controlId)
        {
            try
            {
                // For example, InvalidateControl("btnUndo") makes Office call GetEnabled again for
                // that button, so it reflects the current UndoManager.CanUndo.
                RibbonUI?.InvalidateControl(controlId);
            }
            catch
            {
                // Non-fatal.
            }
        }
    }
}

/*
 * Exports the current OneNote page to a user-chosen file through the OneNote Publish call. Each
 * entry point gets the provider and returns silently if it is null. It then requires a non-blank
 * current page id, shows a save dialog, and publishes in a fixed format. PDF and image have their
 * own copies of this path with their own titles and messages, while Word and HTML share
 * ExportWithFormat. Each path uses two try blocks: the inner one reports a failed Publish with a
 * format-specific message, and the outer one catches failures before that point, such as reading
 * the page id or showing the dialog.
 */
using System;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;

namespace OneNoteGardeBex.Features
{
    /// <summary>导出当前页面（PDF / Word / HTML / 图片）</summary>
    public static class ExportCommand
    {
        private static readonly XNamespace OneNs =
            "http://schemas.microsoft.com/office/onenote/2013/onenote";

        /// <summary>
        /// The provider is fetched again on every call, and callers treat null as nothing to act
        /// on.
        /// </summary>
        private static OneNoteProvider Provider() => ProviderFactory.GetProvider();

        /// <summary>导出当前页为 PDF</summary>
        public static void ExportPdf()
        {
            var prov = Provider(); if (prov == null) return;
            try
            {
                string pageId = prov.GetCurrentPageId();
                // A null, empty or whitespace id stops the export with a warning before any dialog
                // is shown.
                if (string.IsNullOrWhiteSpace(pageId)) { Msg.Warn(Strings.Export_OpenPage); return; }

                using (var dlg = new SaveFileDialog())
                {
                    dlg.Filter   = Strings.Export_PdfFilter;
                    // The suggested name is built from the extension; the user may still pick any
                    // name or extension.
                    dlg.FileName = Strings.Export_FileName(".pdf");
                    dlg.Title    = Strings.Export_PdfTitle;
                    // Cancelling returns with no log entry or message, and the using block
                    // disposes the dialog on every exit.
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;

                    try
                    {
                        // 使用 Publish 直接导出 PDF
                        prov.App.Publish(pageId, dlg.FileName, PublishFormat.pfPDF, "");
                        // Logging and the success message run only after Publish returns, so a
                        // throwing Publish skips both.
                        Logger.Info("Page exported to PDF: " + dlg.FileName);
                        Msg.Info(Strings.Export_PdfDone(dlg.FileName));
                    }
                    catch (Exception ex)
                    {
                        // This inner catch handles Publish failures, so the user gets the
                        // PDF-specific error instead of the generic one from the outer catch.
                        Logger.Error("PDF export failed", ex);
                        Msg.Error(Strings.Export_PdfError(ex.Message));
                    }
                }
            }
            catch (Exception ex) { Logger.Error("ExportPdf failed", ex); Msg.Error(Strings.Export_GenericError(ex.Message)); }
        }

        /// <summary>导出当前页为 Word（.docx）</summary>
        public static void ExportWord()
        {
            // Word goes through the shared helper, which suggests a .docx name.
            ExportWithFormat(Strings.Export_WordFilter, PublishFormat.pfWord, ".docx");
        }

        /// <summary>导出当前页为 HTML</summary>
        public static void ExportHtml()
        {
            // HTML uses the same helper and suggests a .htm name.
            ExportWithFormat(Strings.Export_HtmlFilter, PublishFormat.pfHTML, ".htm");
        }

        /// <summary>导出当前页为图片（EMF）</summary>
        public static void ExportImage()
        {
            var prov = Provider(); if (prov == null) return;
            try
            {
                string pageId = prov.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId)) { Msg.Warn(Strings.Export_OpenPage); return; }

                using (var dlg = new SaveFileDialog())
                {
                    dlg.Filter   = Strings.Export_ImageFilter;
                    dlg.FileName = Strings.Export_FileName(".emf");
                    dlg.Title    = Strings.Export_ImageTitle;
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;

                    // The format is always EMF, whichever filter entry or extension the user picks
                    // in the dialog.
                    var fmt = PublishFormat.pfEMF;

                    try
                    {
                        prov.App.Publish(pageId, dlg.FileName, fmt, "");
                        Logger.Info("Page exported to image: " + dlg.FileName);
                        // Success uses the shared done message, while failure keeps an
                        // image-specific text.
                        Msg.Info(Strings.Export_Done(dlg.FileName));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Image export failed", ex);
                        Msg.Error(Strings.Export_ImageError(ex.Message));
                    }
                }
            }
            catch (Exception ex) { Logger.Error("ExportImage failed", ex); Msg.Error(Strings.Export_GenericError(ex.Message)); }
        }

        // ---- 辅助 ----

        private static void ExportWithFormat(string filter, PublishFormat format, string extension)
        {
            // Follows the same path as ExportPdf, but the filter, format and extension come from
            // the caller, and a single generic dialog title is shared by every format that uses
            // it.
            var prov = Provider(); if (prov == null) return;
            try
            {
                string pageId = prov.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId)) { Msg.Warn(Strings.Export_OpenPage); return; }

                using (var dlg = new SaveFileDialog())
                {
                    dlg.Filter   = filter;
                    dlg.FileName = Strings.Export_FileName(extension);
                    dlg.Title    = Strings.Export_DialogTitle;
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;

                    try
                    {
                        // The page is written to the exact path chosen in the dialog, in the
                        // format the caller passed in.
                        prov.App.Publish(pageId, dlg.FileName, format, "");
                        Logger.Info("Page exported: " + dlg.FileName);
                        Msg.Info(Strings.Export_Done(dlg.FileName));
                    }
                    catch (Exception ex)
                    {
                        // Both catches here log the same text, so the message shown to the user is
                        // the only thing that tells a publish failure from an earlier one.
                        Logger.Error("Export failed", ex);
                        Msg.Error(Strings.Export_Error(ex.Message));
                    }
                }
            }
            catch (Exception ex) { Logger.Error("Export failed", ex); Msg.Error(Strings.Export_GenericError(ex.Message)); }
        }
    }
}

/*
 * Bulk commands that move OneNote content in and out through the OneNote interop Application. They
 * import .one and .html files into the current section, publish each page of the current section
 * as HTML, publish every section of every notebook as a .one backup with a CSV manifest, and list
 * each section's file size and page count. Each public command gets a provider from the factory
 * and returns quietly if there is none. Each wraps its work in a catch that logs the error and
 * shows it to the user. Inside the loops, each file, page or section has its own catch, so one
 * failure is logged and the run goes on. Export and backup write into a new timestamped folder,
 * and EnsurePublished turns a missing or empty output file into a counted failure.
 */
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace OneNoteGardeBex.Features
{
    /// <summary>
    /// 批量工具命令处理器 —— 全部用公共 API
    /// </summary>
    public static class BatchToolCommand
    {
        /// <summary>
        /// Every command calls this first and returns without any message when it yields null.
        /// </summary>
        static OneNoteProvider Provider()
        {
            return ProviderFactory.GetProvider();
        }

        /// <summary>批量导入 .one/.html 文件
        /// 使用 OpenHierarchy 导入 .one 文件到当前分区
        /// 使用 CreateNewPage + UpdatePageContent 导入 .html 转为 OneNote 页面
        /// </summary>
        public static void BatchImport()
        {
            var provider = Provider();
            if (provider == null) return;

            try
            {
                using (var dlg = new OpenFileDialog())
                {
                    dlg.Filter = Strings.Batch_ImportFilter;
                    dlg.Multiselect = true;
                    dlg.Title = Strings.Batch_ImportTitle;
                    // The file picker comes before the section lookup, so cancelling it returns
                    // before OneNote is queried.
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;

                    // The section is read after the files are picked, so the section current at
                    // that moment is used. A blank id aborts the whole import with a warning.
                    var sectionId = provider.GetCurrentSectionId();
                    if (string.IsNullOrWhiteSpace(sectionId))
                {
                    Msg.Warn(Strings.Batch_ImportSection);
                    return;
                }

                    int success = 0, failed = 0;
                    foreach (var file in dlg.FileNames)
                    {
                        try
                        {
                            // The extension is lowercased so ".ONE" or ".Htm" still match. Any
                            // other extension falls through both branches and is counted neither
                            // as a success nor as a failure.
                            string ext = Path.GetExtension(file).ToLowerInvariant();

                            // OpenHierarchy is given the current section id as its reference and
                            // cftNone, so it opens an existing file rather than creating a new
                            // one. The returned id is not used.
                            if (ext == ".one")
                            {
                                // OpenHierarchy 打开 .one 文件
                                provider.App.OpenHierarchy(file, sectionId, out string newSectionId, CreateFileType.cftNone);
                                success++;
                            }
                            else if (ext == ".html" || ext == ".htm")
                            {
                                // CreateNewPage + UpdatePageContent 导入 .html
                                string htmlContent = File.ReadAllText(file, Encoding.UTF8);

                                // A blank page with a title is created in the section, and its new
                                // id is used to read the page XML back.
                                provider.App.CreateNewPage(sectionId, out string newPageId, NewPageStyle.npsBlankPageWithTitle);

                                // 获取新页面 XML 并替换内容
                                var pageXml = provider.GetPageXml(newPageId, PageInfo.piAll);
                                var doc = XDocument.Parse(pageXml);
                                var root = doc.Root;
                                // The page title comes from the file name without its extension,
                                // so "notes.html" becomes a page named "notes".
                                root.SetAttributeValue("name", Path.GetFileNameWithoutExtension(file));

                                // 将 HTML 内容作为单个文本块添加到页面根节点
                                var outline = new XElement(OneNs + "Outline",
                                    new XElement(OneNs + "Position",
                                        new XAttribute("x", "36"),
                                        new XAttribute("y", "200")),
                                    new XElement(OneNs + "OEChildren",
                                        new XElement(OneNs + "OE",
                                            new XElement(OneNs + "T", new XCData(htmlContent)))));
                                // The file's text goes in verbatim as CDATA in a single T element,
                                // in one Outline at x=36, y=200, after the page's existing
                                // children.
                                root.Add(outline);

                                // Passing DateTime.MinValue skips the last-modified check. The
                                // xs2013 schema matches the OneNs namespace used for the new
                                // elements.
                                provider.App.UpdatePageContent(doc.ToString(SaveOptions.DisableFormatting), DateTime.MinValue, XMLSchema.xs2013, false);
                                success++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed file only raises the failure count, and the loop moves on
                            // to the next file.
                            Logger.Error($"Import failed for {file}", ex);
                            failed++;
                        }
                    }

                    Logger.Info($"Batch import: {success} success, {failed} failed");
                    Msg.Info(Strings.Batch_ImportDone(success, failed));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BatchImport failed", ex);
                Msg.Error(Strings.Batch_ImportError(ex.Message));
            }
        }

        /// <summary>批量导出当前分区下所有页面为 HTML
        /// 使用 IApplication::Publish 导出单页为 HTML
        /// </summary>
        public static void BatchExport()
        {
            var provider = Provider();
            if (provider == null) return;

            try
            {
                // Unlike import, the section is checked before any dialog opens, so a missing
                // section never asks for a folder.
                string sectionId = provider.GetCurrentSectionId();
                if (string.IsNullOrWhiteSpace(sectionId))
                {
                    Msg.Warn(Strings.Batch_ExportSection);
                    return;
                }

                using (var dlg = new FolderBrowserDialog())
                {
                    dlg.Description = Strings.Batch_ExportFolder;
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;

                    var pages = provider.GetSectionPages(sectionId);
                    // When the section is empty, the command returns before a folder is created.
                    if (pages.Count == 0)
                    {
                        Msg.Info(Strings.Batch_ExportNoPages);
                        return;
                    }

                    // The user confirms the page count and target folder before anything is
                    // written to disk.
                    if (!Msg.Confirm(Strings.Batch_ExportConfirm(pages.Count, dlg.SelectedPath)))
                        return;

                    string outputDir = CreateRunDirectory(dlg.SelectedPath, "GardeBex-HTML");

                    int success = 0, failed = 0;
                    string firstError = null;
                    for (int i = 0; i < pages.Count; i++)
                    {
                        var page = pages[i];
                        string pageId = (string)page.Attribute("ID") ?? "";
                        // A page without a name falls back to its position, so the fifth page
                        // becomes "page_5".
                        string pageName = (string)page.Attribute("name") ?? $"page_{i + 1}";
                        string safeFileName = SanitizeFileName(pageName);

                        try
                        {
                            // The four-digit index keeps files in section order and keeps pages
                            // with the same title apart. For example, the third page "Plan" is
                            // written as "0003-Plan.htm".
                            string outPath = Path.Combine(outputDir, $"{i + 1:D4}-{safeFileName}.htm");
                            provider.App.Publish(pageId, outPath, PublishFormat.pfHTML, "");
                            // A successful Publish call with no file, or an empty one, is turned
                            // into an exception here, so it is counted as a failure.
                            EnsurePublished(outPath);
                            success++;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Export failed for page {pageId}", ex);
                            // The HResult is shown as eight hex digits. Only the first failure's
                            // detail is kept for the summary message.
                            string detail = $"{pageName}: {ex.Message} (0x{ex.HResult:X8})";
                            if (firstError == null) firstError = detail;
                            failed++;
                        }
                    }

                    Logger.Info($"Batch export: {success} success, {failed} failed");
                    Msg.Info(Strings.Batch_ExportDone(success, failed, outputDir, firstError));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BatchExport failed", ex);
                Msg.Error(Strings.Batch_ExportError(ex.Message));
            }
        }

        /// <summary>批量备份所有笔记本 — 遍历每个分区调用 Publish(pfOneNote)</summary>
        public static void BatchBackup()
        {
            var provider = Provider();
            if (provider == null) return;

            try
            {
                using (var dlg = new FolderBrowserDialog())
                {
                    dlg.Description = Strings.Batch_BackupFolder;
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;

                    var notebooks = provider.GetAllNotebooks();
                    // The run folder is created before any section is published, so it exists even
                    // if every section fails.
                    string outputRoot = CreateRunDirectory(dlg.SelectedPath, "GardeBex-Backup");

                    var manifest = new StringBuilder("Notebook,GroupPath,Section,SectionId,File,Bytes,SHA256\r\n");
                    // Total counts only sections that have an id, and processed counts those
                    // written and verified. The summary shows them as processed/total.
                    int total = 0, processed = 0;

                    for (int n = 0; n < notebooks.Count; n++)
                    {
                        var nb = notebooks[n];
                        string nbName = (string)nb.Attribute("name") ?? "Notebook";
                        string nbId = (string)nb.Attribute("ID") ?? "";

                        // Notebooks without an id are skipped and add nothing to total.
                        if (string.IsNullOrWhiteSpace(nbId)) continue;

                        var sections = provider.GetNotebookSections(nbId);
                        for (int s = 0; s < sections.Count; s++)
                        {
                            var sec = sections[s];
                            string secName = (string)sec.Attribute("name") ?? "Section";
                            string secId = (string)sec.Attribute("ID") ?? "";
                            if (string.IsNullOrWhiteSpace(secId)) continue;
                            // Ancestors lists the nearest group first, so the list is reversed to
                            // put the outermost group first. A section in group "B" inside group
                            // "A" gives "A/B", and a section with no group gives "". This needs
                            // the section elements to still sit in their hierarchy tree.
                            string groupPath = string.Join("/", sec.Ancestors(OneNs + "SectionGroup")
                                .Reverse().Select(g => (string)g.Attribute("name") ?? ""));
                            total++;

                            try
                            {
                                // Notebook and section indexes are padded to three digits. The
                                // second section "Ideas" of the first notebook "Work" goes to
                                // "001-Work\002-Ideas.one".
                                string nbDir = Path.Combine(outputRoot, $"{n + 1:D3}-{SanitizeFileName(nbName)}");
                                string secPath = Path.Combine(nbDir, $"{s + 1:D3}-{SanitizeFileName(secName)}.one");
                                // The notebook folder is created for each section. Creating a
                                // folder that already exists does nothing.
                                Directory.CreateDirectory(nbDir);

                                provider.App.Publish(secId, secPath, PublishFormat.pfOneNote);
                                EnsurePublished(secPath);

                                string relativePath = Path.Combine(Path.GetFileName(nbDir), Path.GetFileName(secPath));
                                // Text fields are quoted through Csv, while the byte size and the
                                // hash are written bare. A row is added only after the file has
                                // been published and checked.
                                manifest.AppendLine($"{Csv(nbName)},{Csv(groupPath)},{Csv(secName)},{Csv(secId)},{Csv(relativePath)},{new FileInfo(secPath).Length},{ComputeSha256(secPath)}");
                                processed++;
                            }
                            catch (Exception ex)
                            {
                                // A failed section is logged only. It gets no manifest row and
                                // shows up as processed being less than total.
                                Logger.Error($"Backup failed for section {secId}", ex);
                            }
                        }
                    }

                    // The manifest is written even when no section succeeded, as UTF-8 with a
                    // byte-order mark.
                    File.WriteAllText(Path.Combine(outputRoot, "manifest.csv"), manifest.ToString(), new UTF8Encoding(true));
                    Logger.Info($"Batch backup: {processed}/{total} sections backed up");
                    Msg.Info(Strings.Batch_BackupDone(processed, total, outputRoot));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BatchBackup failed", ex);
                Msg.Error(Strings.Batch_BackupError(ex.Message));
            }
        }

        /// <summary>分区体积 — 通过分区文件大小获取</summary>
        public static void SectionSize()
        {
            var provider = Provider();
            if (provider == null) return;

            try
            {
                string nbId = provider.GetCurrentNotebookId();
                if (string.IsNullOrWhiteSpace(nbId))
                {
                    Msg.Warn(Strings.Batch_SizeNoNotebook);
                    return;
                }

                var sections = provider.GetNotebookSections(nbId);
                if (sections.Count == 0)
                {
                    Msg.Info(Strings.Batch_SizeNoSections);
                    return;
                }

                var sb = new StringBuilder();
                sb.AppendLine(Strings.Batch_SizeHeader);
                sb.AppendLine(new string('-', 40));

                foreach (var sec in sections)
                {
                    string secName = (string)sec.Attribute("name") ?? Strings.Unnamed;
                    string secId = (string)sec.Attribute("ID") ?? "";
                    // The path attribute is the section's file on disk. Size stays 0 when the path
                    // is missing or the file does not exist.
                    string path = (string)sec.Attribute("path") ?? "";

                    // 通过文件大小获取
                    long size = 0;
                    if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    {
                        size = new FileInfo(path).Length;
                    }

                    // 也获取页面数量（使用 GetSectionPages）
                    int pageCount = 0;
                    if (!string.IsNullOrWhiteSpace(secId))
                    {
                        // Errors while counting pages are swallowed, so that section reports 0
                        // pages instead of stopping the listing.
                        try
                        {
                            pageCount = provider.GetSectionPages(secId).Count;
                        }
                        catch { }
                    }

                    string sizeStr;
                    // Sizes use 1024-based steps. For example, 1536 bytes shows as "1.5 KB" and
                    // 3145728 bytes as "3.0 MB". The F1 format follows the current culture's
                    // decimal separator.
                    if (size < 1024) sizeStr = $"{size} B";
                    else if (size < 1024 * 1024) sizeStr = $"{size / 1024.0:F1} KB";
                    else sizeStr = $"{size / (1024.0 * 1024.0):F1} MB";

                    sb.AppendLine(Strings.Batch_SizeLine(secName, pageCount, sizeStr));
                }

                Msg.Info(sb.ToString(), Strings.Batch_SizeTitle);
                Logger.Info("Section size displayed");
            }
            catch (Exception ex)
            {
                Logger.Error("SectionSize failed", ex);
                Msg.Error(Strings.Batch_SizeError(ex.Message));
            }
        }

        // ── 工具 ──

        static string SanitizeFileName(string name)
        {
            // Each invalid file-name character becomes '_'. Whitespace is trimmed, then trailing
            // dots and spaces are removed, then the name is cut to 80 characters and trimmed
            // again. "a/b?" becomes "a_b_", and a name of only dots becomes "unnamed".
            if (string.IsNullOrWhiteSpace(name)) return "unnamed";
            var invalid = Path.GetInvalidFileNameChars();
            var builder = new StringBuilder(name.Length);
            foreach (char c in name)
                builder.Append(invalid.Contains(c) ? '_' : c);
            string safe = builder.ToString().Trim();
            safe = safe.TrimEnd('.', ' ');
            if (safe.Length > 80) safe = safe.Substring(0, 80).TrimEnd('.', ' ');
            return string.IsNullOrWhiteSpace(safe) ? "unnamed" : safe;
        }

        static string CreateRunDirectory(string parent, string prefix)
        {
            // The stamp keeps milliseconds and uses the invariant culture, so the folder name has
            // the same digit layout on every system locale, for example
            // "GardeBex-Backup-20240102-030405-678".
            string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
            // The loop probes suffixes until it finds an unused name. Attempt 0 has no suffix,
            // attempt 1 appends "-1", and so on, so two runs in the same millisecond get separate
            // folders.
            for (int attempt = 0; ; attempt++)
            {
                string dir = prefix + "-" + stamp + (attempt == 0 ? "" : "-" + attempt.ToString(CultureInfo.InvariantCulture));
                string path = Path.Combine(parent, dir);
                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); return path; }
            }
        }

        /// <summary>
        /// The IOException lets a silent Publish failure reach the caller's per-item catch.
        /// </summary>
        static void EnsurePublished(string path)
        {
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
                throw new IOException("OneNote did not create a non-empty file: " + path);
        }

        /// <summary>
        /// Csv always wraps the value in quotes and doubles any quotes inside it. A null value
        /// becomes an empty quoted field, and He said "hi" becomes "He said ""hi""".
        /// </summary>
        static string Csv(string value) => "\"" + (value ?? "").Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// The file is hashed as a stream and returned as 64 lowercase hex characters without
        /// separators.
        /// </summary>
        static string ComputeSha256(string path)
        {
            using (var stream = File.OpenRead(path))
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// This is the 2013 OneNote namespace. It is used for the elements built during import and
        /// for finding SectionGroup ancestors during backup.
        /// </summary>
        static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";
    }
}

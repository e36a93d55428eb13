/*
 * Drives the export, batch import, batch export, backup, section-size and undo ribbon commands,
 * using a fresh Harness for each test. Each test checks the files, the store XML and the last
 * message that the command leaves. A command that opens a file or folder dialog is answered with
 * Harness.Choose. Results are then read from the temp directory or from a reload of the store
 * file, so the assertions see what the command actually wrote. The undo test relies on UndoManager
 * being static and on the Harness constructor clearing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using OneNoteGardeBex.OneNote;
using Xunit;
using static OneNoteGardeBex.Tests.Harness;

namespace OneNoteGardeBex.Tests
{
    /// <summary>Jobs 29 to 34: export, batch tools and undo.</summary>
    public class ExportBatchTests
    {
        [Fact]
        public void ExportThePageInEachFormat()
        {
            using (var h = new Harness())
            {
                // Each tuple pairs a ribbon control with the extension typed into its save dialog
                // and with the message prefix expected before the path. Only the PDF export uses
                // its own prefix.
                foreach (var (control, ext, done) in new[] { ("btnExportPdf", ".pdf", "PDF exported:\n"), ("btnExportWord", ".docx", "Exported:\n"),
                    ("btnExportHtml", ".htm", "Exported:\n"), ("btnExportImage", ".emf", "Exported:\n") })
                {
                    string path = Path.Combine(h.Dir, "page" + ext);
                    h.Press(control, Choose(new[] { path }));
                    Assert.Equal(done + path, h.LastMessage);
                    // Whatever the extension, the written file must load as XML whose root carries
                    // the current page's name.
                    Assert.Equal("Meeting notes", (string)XElement.Load(path).Attribute("name"));
                }
            }
        }

        [Fact]
        public void BatchImportOpensSectionFilesAndMakesHtmlPages()
        {
            using (var h = new Harness())
            {
                string one = Path.Combine(h.Dir, "Imported meetings.one");
                // Publishes the section found by name as a .one file, so the import has a real
                // section file to open next to the HTML file.
                h.App.Publish(h.Id("会议"), one, Microsoft.Office.Interop.OneNote.PublishFormat.pfOneNote);
                string html = Path.Combine(h.Dir, "Imported.html");
                File.WriteAllText(html, "<p>Hello import</p>");

                // Choose types both paths into one file-name box, quoted and space-separated, and
                // each counts toward the success tally.
                h.Press("btnBatchImport", Choose(new[] { one, html }));
                Assert.Equal("Import complete: 2 success, 0 failed.", h.LastMessage);
                var work = h.Store.Elements(OneNs + "Notebook").First();
                // The imported section is expected to sit after Projects and before the section it
                // was published from.
                Assert.Equal(new[] { "Projects", "Imported meetings", "会议" }, Names(work, "Section"));
                // The section copy keeps the published section's two pages in their order.
                Assert.Equal(new[] { "周一例会", "Retro" }, Names(h.Section("Imported meetings"), "Page"));
                // The HTML file becomes a page named after the file without its extension, and its
                // markup is stored unchanged in the page's last text element.
                Assert.Equal("<p>Hello import</p>", h.Page("Imported").Descendants(OneNs + "T").Last().Value);
            }
        }

        [Fact]
        public void BatchExportWritesANumberedFilePerPage()
        {
            using (var h = new Harness())
            {
                h.Press("btnBatchExport", Choose(h.Dir));
                // Single fails if the command made no matching folder or several, so each run must
                // create exactly one.
                var folder = Directory.GetDirectories(h.Dir, "GardeBex-HTML-*").Single();
                var files = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToList();
                // Seven is the page count of Projects, the section of the current page, so only
                // that section is exported.
                Assert.Equal(7, files.Count);
                // File names are a four-digit, one-based index, a hyphen and the page name.
                // Sorting by file name therefore keeps page order, with Meeting notes first and
                // Guide seventh.
                Assert.Equal("0001-Meeting notes.htm", files[0]);
                Assert.Equal("0007-Guide.htm", files[6]);
                Assert.StartsWith("Export complete: 7 success, 0 failed.", h.LastMessage);
            }
        }

        [Fact]
        public void BackupWritesEverySectionWithAMatchingManifest()
        {
            using (var h = new Harness())
            {
                h.Press("btnBatchBackup", Choose(h.Dir));
                var folder = Directory.GetDirectories(h.Dir, "GardeBex-Backup-*").Single();
                // Skip(1) drops the header row. Plain comma splitting assumes no quoted cell holds
                // a comma.
                var rows = File.ReadAllLines(Path.Combine(folder, "manifest.csv")).Skip(1).Select(l => l.Split(',')).ToList();
                // Eight rows means one per section across both notebooks, the same total that
                // NotebookStatsTotalAndPerNotebook reports.
                Assert.Equal(8, rows.Count);
                // Cells keep their quotes, so the comparison includes them.
                Assert.Equal("\"Archive\"", rows[2][1]);
                foreach (var row in rows)
                {
                    // Column 4 is the backup file name relative to the folder, column 5 its byte
                    // length and column 6 its lowercase hex SHA-256. Each is checked against the
                    // file on disk.
                    string file = Path.Combine(folder, row[4].Trim('"'));
                    Assert.Equal(new FileInfo(file).Length.ToString(), row[5]);
                    using (var sha = SHA256.Create())
                        Assert.Equal(BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant(), row[6]);
                }
                // 8/8 means every section was written; the message may continue after this prefix.
                Assert.StartsWith("Backup complete: 8/8 sections.", h.LastMessage);
            }
        }

        [Fact]
        public void SectionSizeListsPagesAndFileSizes()
        {
            // A 2048-byte file with a unique name is made outside the harness folder and set as
            // the first section's path, so its size reads as 2.0 KB. The finally block deletes it.
            string sized = Path.Combine(Path.GetTempPath(), "gardebex-size-" + Guid.NewGuid().ToString("N") + ".one");
            File.WriteAllBytes(sized, new byte[2048]);
            try
            {
                using (var h = new Harness(s => s.Descendants(OneNs + "Section").First().SetAttributeValue("path", sized)))
                {
                    h.Press("btnSectionSize");
                    // Only the edited section points at a real file, so the others report 0 B. The
                    // current notebook's sections are listed in store order, with the group's
                    // sections after the top-level ones.
                    Assert.Equal(new[] { "Notebook Section Sizes", new string('-', 40), "Projects: 7 pages, 2.0 KB", "会议: 2 pages, 0 B",
                        "History: 1 pages, 0 B", "Old ideas: 1 pages, 0 B" }, h.LastMessage.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
                }
            }
            finally
            {
                File.Delete(sized);
            }
        }

        [Fact]
        public void UndoRestoresTheHierarchyOrThePageAndRemovesCreatedPages()
        {
            using (var h = new Harness())
            {
                // The stack starts empty because the Harness constructor cleared it, so undo only
                // reports that there is nothing to do.
                h.Press("btnUndo");
                Assert.Equal("Nothing to undo.", h.LastMessage);

                var order = Names(h.Section("Projects"), "Page");
                // Undo after a sort restores the section's whole page order, and the message names
                // the undone action.
                h.Press("btnPageSortAsc");
                h.Press("btnUndo");
                Assert.Equal("Undone: Sort pages", h.LastMessage);
                Assert.Equal(order, Names(h.Section("Projects"), "Page"));

                // Snapshot taken before cleaning; after undo, the page's child elements must match
                // it one by one, compared as strings.
                string page = h.Page("Meeting notes").ToString();
                h.Press("btnCleanEmpty");
                h.Press("btnUndo");
                Assert.Equal(XElement.Parse(page).Elements().Select(e => e.ToString()), h.Page("Meeting notes").Elements().Select(e => e.ToString()));

                // The table of contents adds a page and undo deletes it, leaving the original
                // order. Each undo pops one entry, so the stack is now empty.
                h.Press("btnPageToc");
                h.Press("btnUndo");
                Assert.Equal(order, Names(h.Section("Projects"), "Page"));
                Assert.False(UndoManager.CanUndo);
            }
        }
    }
}

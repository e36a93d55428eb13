/*
 * Checks the to-do commands on Meeting notes, where tags with index 0 are to-dos and a tag with
 * index 1 must stay untouched. Completed collects, in page order, the completed attribute of every
 * tag with a given index. Tests also check that a command with nothing to change adds no undo
 * entry.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OneNoteGardeBex.OneNote;
using Xunit;
using static OneNoteGardeBex.Tests.Harness;

namespace OneNoteGardeBex.Tests
{
    /// <summary>Jobs 26 to 28: to-dos of the current page (TagDef symbol 3 only).</summary>
    public class TodoTests
    {
        /// <summary>
        /// Every Tag needs an index attribute, or the int cast throws.
        /// </summary>
        private static string[] Completed(Harness h, int index) => h.Page("Meeting notes").Descendants(OneNs + "Tag")
            .Where(t => (int)t.Attribute("index") == index).Select(t => (string)t.Attribute("completed")).ToArray();

        [Fact]
        public void CompleteAndRestoreTouchOnlyToDosAndSkipUndoWhenNothingChanged()
        {
            using (var h = new Harness())
            {
                // Two of the four to-dos were open, so two are completed; the index 1 tag stays
                // false.
                h.Press("btnCompleteTodos");
                Assert.Equal("Completed 2 todo(s).", h.LastMessage);
                Assert.Equal(new[] { "true", "true", "true", "true" }, Completed(h, 0));
                Assert.Equal(new[] { "false" }, Completed(h, 1));

                // A second run finds nothing to do and adds no undo entry, so the count stays at
                // one.
                h.Press("btnCompleteTodos");
                Assert.Equal("No todos to process.", h.LastMessage);
                Assert.Equal(1, UndoManager.Count);

                // Restore clears all four to-dos and removes their completionDate attributes.
                h.Press("btnRestoreTodos");
                Assert.Equal("Restored 4 todo(s).", h.LastMessage);
                Assert.Equal(new[] { "false", "false", "false", "false" }, Completed(h, 0));
                Assert.DoesNotContain(h.Page("Meeting notes").Descendants(OneNs + "Tag"), t => t.Attribute("completionDate") != null);
            }
        }

        [Fact]
        public void GrayAndRestoreCompletedToDos()
        {
            using (var h = new Harness())
            {
                string before = h.Page("Meeting notes").ToString();
                // Only the text of completed to-dos is wrapped in a grey span, in page order.
                h.Press("btnHideCompleted");
                Assert.Equal("Grayed 2 completed todo(s).", h.LastMessage);
                var grayed = h.Page("Meeting notes").Descendants(OneNs + "T").Select(t => t.Value).Where(v => v.StartsWith("<span style=\"color:#C0C0C0\">")).ToList();
                Assert.Equal(new[] { "<span style=\"color:#C0C0C0\">Send report</span>", "<span style=\"color:#C0C0C0\">Ask finance</span>" }, grayed);

                h.Press("btnHideCompleted");
                Assert.Equal("No completed todos to process.", h.LastMessage);
                // Nothing is left to gray, so no undo entry is added.
                Assert.Equal(1, UndoManager.Count);

                h.Press("btnShowCompleted");
                Assert.Equal("Restored the style of 2 completed todo(s).", h.LastMessage);
                // Showing them again removes the spans and restores every text element exactly.
                Assert.Equal(XElement.Parse(before).Descendants(OneNs + "T").Select(t => t.Value), h.Page("Meeting notes").Descendants(OneNs + "T").Select(t => t.Value));
            }
        }

        [Fact]
        public void ExportToDosAsCsvAndTxt()
        {
            using (var h = new Harness())
            {
                string csv = Path.Combine(h.Dir, "todos.csv");
                // The .csv extension selects CSV: a quoted header, then the number, quoted
                // content, status and indent level of each to-do; Ask finance sits at level 1.
                h.Press("btnExportTodos", Choose(new[] { csv }));
                Assert.Equal(new[] { "\"#\",\"Content\",\"Status\",\"Indent\"", "1,\"Book flights\",\"Pending\",0", "2,\"Send report\",\"Completed\",0",
                    "3,\"Check budget\",\"Pending\",0", "4,\"Ask finance\",\"Completed\",1" }, File.ReadAllLines(csv));
                Assert.Equal("Todos exported to:\n" + csv, h.LastMessage);

                string txt = Path.Combine(h.Dir, "todos.txt");
                // The .txt format has four lines before the items, two of them checked here, then
                // one line per to-do indented two spaces per level.
                h.Press("btnExportTodos", Choose(new[] { txt }));
                var lines = File.ReadAllLines(txt);
                Assert.Equal("=== Todo List ===", lines[0]);
                Assert.Equal("Page: Meeting notes", lines[1]);
                Assert.Equal(new[] { "[Pending] Book flights", "[Completed] Send report", "[Pending] Check budget", "  [Completed] Ask finance" }, lines.Skip(4));
            }
        }
    }
}

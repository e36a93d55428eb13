/*
 * Checks the page commands on the Projects section, whose sample order is Meeting notes, the
 * subpage agenda details, Zebra plan, 报告, 附录, Apple review and Guide. Each test builds a Harness,
 * optionally edits the sample, and moves the current page with NavigateTo where needed. It then
 * presses one ribbon control and compares the reloaded page names, attributes or messages. Dialog
 * commands get an Action<Form> that sets checkboxes or text by position before clicking OK.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using static OneNoteGardeBex.Tests.Harness;

namespace OneNoteGardeBex.Tests
{
    /// <summary>Jobs 3 to 11: page management in the current section.</summary>
    public class PageTests
    {
        /// <summary>
        /// Page names of a section in store order; the section defaults to Projects.
        /// </summary>
        private static string[] Pages(Harness h, string section = "Projects") => Names(h.Section(section), "Page").ToArray();

        [Fact]
        public void SortKeepsSubpagesUnderTheirParentAndReadsChineseAsPinyin()
        {
            using (var h = new Harness())
            {
                // Ascending order reads the Chinese titles by pinyin, so 报告 falls between Apple
                // review and Guide. Agenda details and 附录 stay directly after the page above them.
                h.Press("btnPageSortAsc");
                Assert.Equal(new[] { "Apple review", "报告", "附录", "Guide", "Meeting notes", "agenda details", "Zebra plan" }, Pages(h));
                // Descending reverses the blocks but keeps the order inside each block, so agenda
                // details still follows Meeting notes.
                h.Press("btnPageSortDesc");
                Assert.Equal(new[] { "Zebra plan", "Meeting notes", "agenda details", "Guide", "报告", "附录", "Apple review" }, Pages(h));
                Assert.Equal("Pages sorted.", h.LastMessage);
            }
        }

        [Fact]
        public void PinMovesATopLevelPageWithItsBlockAndASubpageAlone()
        {
            using (var h = new Harness())
            {
                // With Meeting notes current, pinning to the bottom moves it together with its
                // subpage.
                h.Press("btnPagePinBottom");
                Assert.Equal(new[] { "Zebra plan", "报告", "附录", "Apple review", "Guide", "Meeting notes", "agenda details" }, Pages(h));

                // Pinning 附录 moves it alone and removes its isSubPage attribute, while agenda
                // details keeps its flag.
                h.NavigateTo("附录");
                h.Press("btnPagePinTop");
                Assert.Equal(new[] { "附录", "Zebra plan", "报告", "Apple review", "Guide", "Meeting notes", "agenda details" }, Pages(h));
                Assert.Null(h.Page("附录").Attribute("isSubPage"));
                Assert.Equal("true", (string)h.Page("agenda details").Attribute("isSubPage"));
            }
        }

        [Fact]
        public void PinOfTheSecondLeadingSubpageMovesThatPage()
        {
            // The edit also marks the first page, Meeting notes, as a subpage, so the section
            // starts with two subpages in a row.
            using (var h = new Harness(s => s.Descendants(OneNs + "Page").First().SetAttributeValue("isSubPage", "true")))
            {
                h.NavigateTo("agenda details");
                // Pinning the second of them moves only agenda details, and Meeting notes keeps
                // its flag.
                h.Press("btnPagePinBottom");
                Assert.Equal(new[] { "Meeting notes", "Zebra plan", "报告", "附录", "Apple review", "Guide", "agenda details" }, Pages(h));
                Assert.Equal("true", (string)h.Page("Meeting notes").Attribute("isSubPage"));
            }
        }

        [Fact]
        public void NumberReplacesAnOldNumberOnTopLevelPages()
        {
            // An old prefix such as "7 - " is replaced rather than stacked. Subpages get no
            // number, so the five top-level pages are numbered 01 to 05.
            using (var h = new Harness(s => s.Descendants(OneNs + "Page").First(p => (string)p.Attribute("name") == "Zebra plan").SetAttributeValue("name", "7 - Zebra plan")))
            {
                h.Press("btnPageNumber");
                Assert.Equal(new[] { "01 Meeting notes", "agenda details", "02 Zebra plan", "03 报告", "附录", "04 Apple review", "05 Guide" }, Pages(h));
                // The first message is the confirmation, which Press answers with Yes by default.
                Assert.Equal("Add number prefix to 5 pages. Continue?", h.Messages[0]);
            }
        }

        [Fact]
        public void MergeAppendsSourceOutlinesBelowTheTargetAndKeepsTheSources()
        {
            using (var h = new Harness())
            {
                // Boxes are checked by position, so the result depends on the form's list order;
                // the asserts show Apple review's content merged into Zebra plan.
                h.Press("btnPageMerge", f =>
                {
                    var boxes = All<CheckBox>(f).ToList();
                    for (int i = 0; i < boxes.Count; i++) boxes[i].Checked = i == 2 || i == 5;
                    Ok(f);
                });
                var outlines = h.Page("Zebra plan").Elements(OneNs + "Outline").ToList();
                Assert.Equal(2, outlines.Count);
                Assert.Contains("apple harvest", outlines[1].Value);
                // The appended outline is placed below the target's existing outline, compared by
                // the y coordinate.
                Assert.True((double)outlines[1].Element(OneNs + "Position").Attribute("y") > (double)outlines[0].Element(OneNs + "Position").Attribute("y"));
                // The source page still holds its text.
                Assert.Contains("apple harvest", h.Page("Apple review").Value);
                Assert.Equal("Merged content from 1 page(s). Source pages remain in place.", h.LastMessage);
            }
        }

        [Fact]
        public void SplitMakesAPagePerHeadingAndUndoRemovesThem()
        {
            using (var h = new Harness())
            {
                // With Guide current, the first chapter stays on Guide and each later heading
                // becomes a new page named after it.
                h.NavigateTo("Guide");
                h.Press("btnPageSplit");
                Assert.Equal("Split complete. Created 2 new pages.", h.LastMessage);
                Assert.Contains("The second chapter.", h.Page("Chapter Two").Value);
                Assert.Contains("The third chapter.", h.Page("Chapter Three").Value);
                Assert.DoesNotContain("Chapter Two", h.Page("Guide").Value);
                Assert.Contains("The first chapter.", h.Page("Guide").Value);

                // Undo removes both created pages and restores Guide's content, giving back the
                // original seven-page order.
                h.Press("btnUndo");
                Assert.Equal(new[] { "Meeting notes", "agenda details", "Zebra plan", "报告", "附录", "Apple review", "Guide" }, Pages(h));
                Assert.Contains("The second chapter.", h.Page("Guide").Value);
            }
        }

        [Fact]
        public void RenameAppliesRemovePrefixAndSuffixToCheckedPagesOnly()
        {
            using (var h = new Harness())
            {
                // The result shows the first box is the prefix, the second the suffix and the
                // third the text removed, so "Zebra plan" becomes "[Zebra]". Clear All unchecks
                // every page before two are checked.
                h.Press("btnPageRename", f =>
                {
                    var boxes = All<TextBox>(f).ToList();
                    boxes[0].Text = "[";
                    boxes[1].Text = "]";
                    boxes[2].Text = " plan";
                    Click(f, "Clear All");
                    var list = All<CheckedListBox>(f).Single();
                    list.SetItemChecked(2, true);
                    list.SetItemChecked(5, true);
                    Ok(f);
                });
                // Apple review has no " plan" to remove, so it only gains the brackets; unchecked
                // pages are untouched.
                Assert.Equal(new[] { "Meeting notes", "agenda details", "[Zebra]", "报告", "附录", "[Apple review]", "Guide" }, Pages(h));
                Assert.Equal("2 pages renamed.", h.LastMessage);
            }
        }

        [Fact]
        public void StatsCountParagraphsCharactersImagesAndAttachments()
        {
            using (var h = new Harness())
            {
                // Counts are for the current page; 113 characters with spaces minus 100 without
                // means 13 whitespace characters.
                h.Press("btnPageStats");
                var lines = h.LastMessage.Split('\n').Select(l => l.Trim()).ToList();
                Assert.Contains("Total paragraphs: 10", lines);
                Assert.Contains("Non-empty: 8", lines);
                Assert.Contains("Empty: 2", lines);
                Assert.Contains("Total chars (w/ spaces): 113", lines);
                Assert.Contains("Total chars (w/o spaces): 100", lines);
                Assert.Contains("Images: 1", lines);
                Assert.Contains("Attachments: 0", lines);
            }
        }

        [Fact]
        public void TocGetsALinkPerPage()
        {
            using (var h = new Harness())
            {
                // The new page becomes current. Its seven links equal the number of Projects pages
                // before it was added, so it does not link to itself.
                h.Press("btnPageToc");
                var toc = h.Page("Table of Contents");
                Assert.Equal("true", (string)toc.Attribute("isCurrentlyViewed"));
                var links = toc.Descendants(OneNs + "T").Select(t => t.Value).Where(v => v.Contains("<a href=\"onenote:")).ToList();
                Assert.Equal(7, links.Count);
                Assert.Contains(links, l => l.Contains(">Zebra plan</a>"));
            }
        }

        [Fact]
        public void MoveTakesTheSubpagesAlong()
        {
            using (var h = new Harness())
            {
                // The list shows the current notebook's other sections, with group sections
                // prefixed by the group name; OK with the default choice moves the page to 会议.
                h.Press("btnPageMove", f =>
                {
                    Assert.Equal(new object[] { "会议", "Archive / History", "Archive / Old ideas" }, All<ListBox>(f).Single().Items.Cast<object>().ToArray());
                    Ok(f);
                });
                // The moved page and its subpage are appended after 会议's existing pages.
                Assert.Equal(new[] { "周一例会", "Retro", "Meeting notes", "agenda details" }, Pages(h, "会议"));
                Assert.Equal(new[] { "Zebra plan", "报告", "附录", "Apple review", "Guide" }, Pages(h));
                Assert.Equal("Page moved to the target section.", h.LastMessage);
            }
        }

        [Fact]
        public void PinWithoutACurrentPageWarns()
        {
            // With the only current-page marker removed, the command stops after a single warning.
            using (var h = new Harness(s => s.Descendants(OneNs + "Page").Single(p => p.Attribute("isCurrentlyViewed") != null).SetAttributeValue("isCurrentlyViewed", null)))
            {
                h.Press("btnPagePinTop");
                Assert.Equal(new[] { "Cannot get current page." }, h.Messages);
            }
        }
    }
}

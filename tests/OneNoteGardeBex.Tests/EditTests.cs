/*
 * Drives the add-in's page editing buttons through Harness and checks the stored page XML and the
 * last message shown. Where a button opens a dialog, the test passes an action that fills in or
 * clicks the dialog's controls. Find fills the find/replace dialog. FirstText and LastOutline read
 * back the first paragraph of a page and the last outline of "Meeting notes".
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using OneNoteGardeBex.OneNote;
using Xunit;
using static OneNoteGardeBex.Tests.Harness;

namespace OneNoteGardeBex.Tests
{
    /// <summary>Jobs 18 to 21 and 23 to 25: editing the current page.</summary>
    public class EditTests
    {
        /// <summary>
        /// Puts "plan" in visible text, in a tag attribute and inside a span. It puts "amp" inside
        /// an entity and as a bare word, so a replacement that touched markup would show up in the
        /// asserts.
        /// </summary>
        private const string Marked = "plan &amp; Plan <span style=\"plan\">plan</span> amp";

        /// <summary>
        /// Picks controls by their order on the form: the first two text boxes are find and
        /// replace, and the first two check boxes are "all" and "match case". Reordering the
        /// dialog's controls breaks this.
        /// </summary>
        private static Action<Form> Find(string find, string replace, bool all, bool matchCase) => f =>
        {
            var texts = All<TextBox>(f).ToList();
            texts[0].Text = find;
            texts[1].Text = replace;
            var boxes = All<CheckBox>(f).ToList();
            boxes[0].Checked = all;
            boxes[1].Checked = matchCase;
            Ok(f);
        };

        private static string FirstText(Harness h, string page) => h.Page(page).Element(OneNs + "Outline").Descendants(OneNs + "T").First().Value;

        /// <summary>
        /// Strips HTML after joining the last outline's T values with newlines, so the inserted
        /// text is compared as plain lines.
        /// </summary>
        private static string LastOutline(Harness h) => PageParser.StripHtml(string.Join("\n",
            h.Page("Meeting notes").Elements(OneNs + "Outline").Last().Descendants(OneNs + "T").Select(t => t.Value)));

        [Fact]
        public void FindReplaceOnThePageLeavesTagsAndEntitiesAlone()
        {
            // The action edits the store before the test runs, so the first paragraph of "Meeting
            // notes" holds Marked.
            using (var h = new Harness(s => s.Descendants(OneNs + "Outline").First().Descendants(OneNs + "T").First().ReplaceNodes(new XCData(Marked))))
            {
                // "PLAN" is matched without case and only once, so only the first visible "plan"
                // becomes "aim". The "Plan" after it and the span's text stay unchanged.
                h.Press("btnFindReplace", Find("PLAN", "aim", false, false));
                Assert.Equal("aim &amp; Plan <span style=\"plan\">plan</span> amp", FirstText(h, "Meeting notes"));
                Assert.Equal("Replaced 1 occurrence(s).", h.LastMessage);

                // With case matching, "Plan" is skipped, and the style attribute's "plan" is
                // markup, so only the span's text changes.
                h.Press("btnFindReplace", Find("plan", "goal", true, true));
                Assert.Equal("aim &amp; Plan <span style=\"plan\">goal</span> amp", FirstText(h, "Meeting notes"));

                // The "amp" inside "&amp;" is left alone. The bare word becomes "<x>", which is
                // stored escaped.
                h.Press("btnFindReplace", Find("amp", "<x>", true, false));
                Assert.Equal("aim &amp; Plan <span style=\"plan\">goal</span> &lt;x&gt;", FirstText(h, "Meeting notes"));

                h.Press("btnFindReplace", Find("", "x", true, false));
                Assert.Equal("Enter text to find.", h.LastMessage);
            }
        }

        [Fact]
        public void SectionFindReplaceChangesEveryPageAndUndoRestoresThem()
        {
            using (var h = new Harness())
            {
                h.Press("btnSectionFindReplace", Find("chapter", "part", true, false));
                // All six matches are on the page "Guide", so the count reads one page. Undo below
                // has to bring all of them back.
                Assert.Equal("Section find/replace complete: 6 occurrence(s) across 1 page(s).", h.LastMessage);
                Assert.Contains("The first part.", h.Page("Guide").Value);
                Assert.DoesNotContain("hapter", h.Page("Guide").Value);
                h.Press("btnUndo");
                Assert.Contains("The first chapter.", h.Page("Guide").Value);
            }
        }

        [Fact]
        public void CleanRemovesEmptyParagraphsButNotImagesOrIndentedText()
        {
            // Adds a paragraph holding only an image, and an empty paragraph whose child paragraph
            // holds "Indented". The asserts check that cleaning keeps the image and the indented
            // text.
            using (var h = new Harness(s => s.Descendants(OneNs + "OEChildren").First().Add(
                new XElement(OneNs + "OE", new XElement(OneNs + "Image", new XAttribute("format", "png"))),
                new XElement(OneNs + "OE", new XElement(OneNs + "T", new XCData("")),
                    new XElement(OneNs + "OEChildren", new XElement(OneNs + "OE", new XElement(OneNs + "T", new XCData("Indented"))))))))
            {
                h.Press("btnCleanEmpty");
                Assert.Equal("Cleaned: removed 2 empty paragraphs, handled empty headings.", h.LastMessage);
                var outline = h.Page("Meeting notes").Element(OneNs + "Outline");
                var texts = outline.Descendants(OneNs + "T").Select(t => t.Value).ToList();
                // The counts of 2 removed paragraphs and 9 remaining texts depend on the sample
                // page together with the two added paragraphs.
                Assert.Equal(9, texts.Count);
                Assert.Equal("Indented", texts.Last());
                Assert.Single(outline.Descendants(OneNs + "Image"));
            }
        }

        [Fact]
        public void CaseConversionAppliesEachChoice()
        {
            using (var h = new Harness())
            {
                // The ids are taken first because each page update renames the page after its
                // title, which would break lookups by name if the title changed.
                string zebra = h.Id("Zebra plan"), meeting = h.Id("Meeting notes");
                h.NavigateTo("Zebra plan");
                var expected = new[] { "STRIPES AND MORE STRIPES.", "stripes and more stripes.", "Stripes and more stripes.",
                    "Stripes And More Stripes.", "sTRIPES aND mORE sTRIPES." };
                var choices = new[] { "UPPERCASE", "lowercase", "Sentence case", "Title Case", "tOGGLE cASE" };
                // Each choice works on the result of the one before. Lowercase gives "stripes and
                // more stripes.", Sentence case turns that into "Stripes and more stripes.", and
                // Toggle case then swaps every letter of the Title Case result.
                for (int i = 0; i < choices.Length; i++)
                {
                    h.Press("btnCaseConvert", f => Click(f, choices[i]));
                    Assert.Equal(expected[i], FirstText(h, zebra));
                }

                h.NavigateTo("Meeting notes");
                h.Press("btnCaseConvert", f => Click(f, "UPPERCASE"));
                // Converts only visible text: the span's markup and the "&amp;" entity come
                // through unchanged.
                Assert.Equal("AGENDA FOR THE <span style=\"font-weight:bold\">Q2</span> REVIEW &amp; PLAN", FirstText(h, meeting));
                Assert.Equal("Converted 7 paragraph(s).", h.LastMessage);
                // Once everything is already uppercase, a second press reports that there is
                // nothing to convert.
                h.Press("btnCaseConvert", f => Click(f, "UPPERCASE"));
                Assert.Equal("No text to convert.", h.LastMessage);
            }
        }

        [Fact]
        public void InsertHorizontalRuleAppendsAnOutline()
        {
            using (var h = new Harness())
            {
                int before = h.Page("Meeting notes").Elements(OneNs + "Outline").Count();
                h.Press("btnInsertHr");
                Assert.Equal(before + 1, h.Page("Meeting notes").Elements(OneNs + "Outline").Count());
                Assert.Equal(new string('─', 40), LastOutline(h));
            }
        }

        [Fact]
        public void InsertCalendarShowsTheCurrentMonthWithTodayMarked()
        {
            using (var h = new Harness())
            {
                h.Press("btnInsertCalendar");
                var now = DateTime.Now;
                var lines = LastOutline(h).Split('\n');
                // The first line has the year and the month number, not padded, separated by two
                // spaces.
                Assert.Contains(now.Year + "  " + now.Month, lines[0]);
                Assert.Equal("Su  Mo  Tu  We  Th  Fr  Sa", lines[1]);
                Assert.Contains(string.Format("[{0,2}]", now.Day), string.Join("", lines.Skip(2)));
                Assert.Contains(string.Format(" {0,2}", DateTime.DaysInMonth(now.Year, now.Month)), lines.Last());
                // Day 8 falls one week after day 1, so it sits in the same column of the next row.
                // This checks that the week rows line up.
                Assert.Equal(lines[2].IndexOf('1'), lines[3].IndexOf('8'));
            }
        }

        [Fact]
        public void InsertDateTimeAppendsTheCurrentTime()
        {
            using (var h = new Harness())
            {
                h.Press("btnInsertDateTime");
                var text = LastOutline(h);
                Assert.Matches(new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$"), text);
                // The text must start with today's local date in the same format as the pattern
                // above.
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), text);
            }
        }
    }
}

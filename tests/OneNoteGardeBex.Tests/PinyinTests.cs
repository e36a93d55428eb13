/*
 * Presses the pinyin command with the sample's selected text on Meeting notes and checks the
 * outline it appends. It also checks that selected text without Chinese characters only produces a
 * warning and leaves the page unchanged.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static OneNoteGardeBex.Tests.Harness;

namespace OneNoteGardeBex.Tests
{
    /// <summary>Job 22: pinyin for the selected Chinese text.</summary>
    public class PinyinTests
    {
        [Fact]
        public void InsertPinyinAddsAnOutlineWithTheReadings()
        {
            using (var h = new Harness())
            {
                h.Press("btnInsertPinyin");
                var last = h.Page("Meeting notes").Elements(OneNs + "Outline").Last();
                // StripHtml removes the markup, leaving each character followed by its toned
                // reading in parentheses.
                Assert.Equal("Pinyin: 我(wǒ)们(men)下(xià)周(zhōu)去(qù)北(běi)京(jīng)", OneNoteGardeBex.OneNote.PageParser.StripHtml(last.Value));
                Assert.Empty(h.Messages);
            }
        }

        [Fact]
        public void InsertPinyinWithoutChineseLeavesThePageAlone()
        {
            // Replaces the selected text with Latin text, so no Chinese is found.
            using (var h = new Harness(s => s.Descendants(OneNs + "T").Single(t => t.Attribute("selected") != null).ReplaceNodes(new XCData("hello"))))
            {
                string before = h.Page("Meeting notes").ToString();
                h.Press("btnInsertPinyin");
                Assert.Equal(new[] { "No Chinese characters detected." }, h.Messages);
                Assert.Equal(before, h.Page("Meeting notes").ToString());
            }
        }
    }
}

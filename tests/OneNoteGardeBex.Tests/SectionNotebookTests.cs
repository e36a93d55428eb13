/*
 * Checks section and notebook commands against the two sample notebooks, Work and 个人, reloading
 * the store after each press. Section commands act on the notebook of the current page, which
 * NavigateTo changes, while notebook commands act on all notebooks.
 */
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static OneNoteGardeBex.Tests.Harness;

namespace OneNoteGardeBex.Tests
{
    /// <summary>Jobs 12 to 17: sections of the current notebook, and the notebooks.</summary>
    public class SectionNotebookTests
    {
        /// <summary>
        /// Single throws if no notebook, or more than one, has that name.
        /// </summary>
        private static XElement Notebook(Harness h, string name) =>
            h.Store.Elements(OneNs + "Notebook").Single(n => (string)n.Attribute("name") == name);

        [Fact]
        public void SortSectionsReadsChineseAsPinyinAndKeepsTheirPages()
        {
            using (var h = new Harness())
            {
                // Moving to the page Shop makes 个人 the current notebook.
                h.NavigateTo("Shop");
                h.Press("btnSectionSortAsc");
                // Chinese and Latin names share one pinyin-based order, and descending is its
                // exact reverse.
                Assert.Equal(new[] { "阿里", "Apple", "北京", "beta" }, Names(Notebook(h, "个人"), "Section"));
                h.Press("btnSectionSortDesc");
                Assert.Equal(new[] { "beta", "北京", "Apple", "阿里" }, Names(Notebook(h, "个人"), "Section"));
                // Sections move whole, so 阿里 still holds its page.
                Assert.Equal(new[] { "Shop" }, Names(h.Section("阿里"), "Page"));
                Assert.Equal("Sections sorted.", h.LastMessage);
            }
        }

        [Fact]
        public void NumberSectionsRestartsInsideAGroup()
        {
            using (var h = new Harness())
            {
                // Numbering starts again at 01 inside the section group, and renamed sections keep
                // their pages.
                h.Press("btnSectionNumber");
                var work = Notebook(h, "Work");
                Assert.Equal(new[] { "01 Projects", "02 会议" }, Names(work, "Section"));
                Assert.Equal(new[] { "01 History", "02 Old ideas" }, Names(work.Element(OneNs + "SectionGroup"), "Section"));
                Assert.Equal(7, h.Section("01 Projects").Elements(OneNs + "Page").Count());
            }
        }

        [Fact]
        public void SectionColorWritesTheChosenColour()
        {
            using (var h = new Harness())
            {
                // 0x12, 0x34 and 0xAB become #1234AB, two upper-case hex digits per channel. Only
                // the current section changes.
                h.Press("btnSectionColor", Choose(Color.FromArgb(0x12, 0x34, 0xAB)));
                Assert.Equal("#1234AB", (string)h.Section("Projects").Attribute("color"));
                // 会议 keeps its sample colour.
                Assert.Equal("#F6B078", (string)h.Section("会议").Attribute("color"));
            }
        }

        [Fact]
        public void SectionStatsCountPagesCharactersAndImages()
        {
            using (var h = new Harness())
            {
                h.Press("btnSectionStats");
                // Totals are for Projects, the current section.
                Assert.Equal(new[] { "Pages in section: 7", "Total chars: 352", "Images: 1" },
                    h.LastMessage.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            }
        }

        [Fact]
        public void SortNotebooksByName()
        {
            // Renaming the last notebook to Alpha makes the sorted order differ from the sample's
            // order.
            using (var h = new Harness(s => s.Elements(OneNs + "Notebook").Last().SetAttributeValue("name", "Alpha")))
            {
                h.Press("btnNotebookSort");
                Assert.Equal(new[] { "Alpha", "Work" }, Names(h.Store, "Notebook"));
                Assert.Equal("Notebooks sorted.", h.LastMessage);
            }
        }

        [Fact]
        public void NotebookStatsTotalAndPerNotebook()
        {
            using (var h = new Harness())
            {
                h.Press("btnNotebookStats");
                // 15 pages is 11 in Work plus 4 in 个人; sections inside a group count toward their
                // notebook.
                Assert.Equal(new[] { "Total notebooks: 2", "Total sections: 8", "Total pages: 15", "Work: 4 sections, 11 pages", "个人: 4 sections, 4 pages" },
                    h.LastMessage.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            }
        }

        [Fact]
        public void SectionCommandsWithoutACurrentNotebookWarn()
        {
            // With no element marked current, both section commands warn and change nothing.
            using (var h = new Harness(s =>
            {
                foreach (var e in s.Descendants()) e.SetAttributeValue("isCurrentlyViewed", null);
            }))
            {
                h.Press("btnSectionSortAsc");
                h.Press("btnSectionNumber");
                Assert.Equal(new[] { "Cannot get current notebook.", "Cannot get current notebook." }, h.Messages);
                Assert.Equal(new[] { "Projects", "会议" }, Names(Notebook(h, "Work"), "Section"));
            }
        }
    }
}

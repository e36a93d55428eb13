/*
 * Loads the add-in through Harness and checks two things. The first test checks that
 * Connect.Instance lives from connection to disposal and that UiThread.Post runs work on a
 * separate UI thread. The second reads the ribbon XML and calls the add-in's ribbon callbacks
 * directly to check the button count, labels and tips in two languages, PNG icons and the undo
 * button's enabled state.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;
using OneNoteGardeBex.AddIn;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;
using Xunit;

namespace OneNoteGardeBex.Tests
{
    /// <summary>Jobs 1 and 2: loading the add-in and its ribbon.</summary>
    public class AddInTests
    {
        /// <summary>
        /// Lets the tests call the ribbon getters for any id, including the tab's, without going
        /// through a drawn ribbon.
        /// </summary>
        private sealed class Control : IRibbonControl
        {
            public Control(string id) { Id = id; }
            public string Id { get; }
        }

        [Fact]
        public void ConnectRunsPostedWorkOnTheUiThreadAndDisconnectClearsTheInstance()
        {
            var h = new Harness();
            Assert.Same(h.AddIn, Connect.Instance);
            int threadId = 0;
            using (var done = new ManualResetEventSlim())
            {
                UiThread.Post(() => { threadId = Thread.CurrentThread.ManagedThreadId; done.Set(); });
                // Waits up to ten seconds for the posted action, so a UI thread that never runs
                // fails here rather than hanging the test.
                Assert.True(done.Wait(10000));
            }
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, threadId);
            h.Dispose();
            Assert.Null(Connect.Instance);
        }

        [Fact]
        public void RibbonHasEveryControlWithLabelsTipsIconsAndUndoState()
        {
            using (var h = new Harness())
            {
                var ids = h.Ribbon.Descendants().Where(e => e.Name.LocalName == "button").Select(e => (string)e.Attribute("id")).ToList();
                // Counts every button element in the ribbon XML at any depth; adding or removing a
                // ribbon button means changing this number.
                Assert.Equal(40, ids.Count);
                Assert.Equal("OnRibbonLoad", (string)h.Ribbon.Attribute("onLoad"));

                Strings.SetLanguage("zh");
                Assert.Equal("升序排序", h.AddIn.GetLabel(new Control("btnPageSortAsc")));
                Assert.Equal("页面升序排序", h.AddIn.GetScreentip(new Control("btnPageSortAsc")));
                Assert.Equal("简整", h.AddIn.GetLabel(new Control("tabGardeBex")));
                // Switches back to English before the English assertions below.
                Strings.SetLanguage("en");
                Assert.Equal("Sort Asc", h.AddIn.GetLabel(new Control("btnPageSortAsc")));
                Assert.Equal("Sort pages A-Z", h.AddIn.GetScreentip(new Control("btnPageSortAsc")));
                Assert.False(string.IsNullOrEmpty(h.AddIn.GetSupertip(new Control("btnPageSortAsc"))));

                foreach (var id in ids)
                {
                    IStream stream = h.AddIn.GetImage(new Control(id));
                    Assert.NotNull(stream);
                    var header = new byte[8];
                    // A zero pointer for the byte count is allowed by IStream.Read. The eight
                    // bytes must be the standard PNG file signature.
                    stream.Read(header, 8, IntPtr.Zero);
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, header);
                }

                // Undo starts disabled because nothing has been changed yet; one sort press gives
                // it something to undo.
                Assert.False(h.AddIn.GetEnabled(new Control("btnUndo")));
                Assert.True(h.AddIn.GetEnabled(new Control("btnPageSortAsc")));
                h.Press("btnPageSortAsc");
                Assert.True(h.AddIn.GetEnabled(new Control("btnUndo")));
            }
        }
    }
}

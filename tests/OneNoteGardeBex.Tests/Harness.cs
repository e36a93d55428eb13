/*
 * Connects the add-in's Connect object to an OneNoteApplication loaded from a temporary copy of
 * SampleNotebooks.xml, one copy per test, and Dispose tears it down. Press finds a button in the
 * ribbon XML that the add-in returns and invokes its onAction method by reflection. It then polls
 * the add-in's UI thread until no frame from the Features namespace or UndoCommand is left on the
 * stack, answering each modal form with the next queued Action<Form> or with Ok. Store, Page,
 * Section and Id reload the store file on every call, so they see the latest saved state. Test
 * parallelization is turned off for the assembly, and each Harness clears the static UndoManager
 * and sets the static language.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using OneNoteGardeBex.AddIn;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.UI;
using OneNoteHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OneNoteGardeBex.Tests
{
    /// <summary>
    /// Connects the add-in to the stand-in OneNote on a copy of the sample notebooks, presses
    /// ribbon controls through the handlers the ribbon XML names, and answers the dialogs the
    /// commands open on the add-in's UI thread, recording every message shown.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        /// <summary>
        /// Uses the same namespace as OneNoteApplication, so XName lookups in tests match the
        /// store.
        /// </summary>
        public static readonly XNamespace OneNs = OneNoteApplication.OneNs;
        /// <summary>
        /// Office custom UI namespace, used to find buttons in the ribbon XML.
        /// </summary>
        private static readonly XNamespace UiNs = "http://schemas.microsoft.com/office/2006/01/customui";

        /// <summary>
        /// Unique folder per Harness holding the store copy and any files tests write; Dispose
        /// deletes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "gardebex-test-" + Guid.NewGuid().ToString("N"));
        public readonly string StorePath;
        public readonly OneNoteApplication App;
        public readonly Connect AddIn = new Connect();
        /// <summary>
        /// In order, the text of each modal form that has a message field; forms without that field
        /// add nothing.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public readonly XElement Ribbon;

        public Harness(Action<XElement> editSample = null)
        {
            Directory.CreateDirectory(Dir);
            StorePath = Path.Combine(Dir, "store.xml");
            var sample = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleNotebooks.xml"));
            // The optional edit runs on the sample before it is saved, so a test can change
            // attributes such as path, name or isCurrentlyViewed before the add-in sees them.
            editSample?.Invoke(sample);
            sample.Save(StorePath);
            App = new OneNoteApplication(StorePath);
            // UndoManager is static, so its stack is cleared to keep one test's undo entries out
            // of the next test.
            UndoManager.Clear();
            Strings.SetLanguage("en");
            Array custom = new object[0];
            // Connects as at startup, passing an empty array because the signature takes the
            // custom Array by ref.
            AddIn.OnConnection(App, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            // Parsed once after connecting; Press looks up controls and their onAction names here.
            Ribbon = XDocument.Parse(AddIn.GetCustomUI("Microsoft.OneNote")).Root;
        }

        /// <summary>
        /// Loads the file again on each access, so a held XElement is only a snapshot and later
        /// commands need a fresh read.
        /// </summary>
        public XElement Store => XElement.Load(StorePath);

        /// <summary>
        /// Returns the first page in store order whose name or ID matches; First throws if none
        /// does.
        /// </summary>
        public XElement Page(string nameOrId) => Store.Descendants(OneNs + "Page").First(p => (string)p.Attribute("name") == nameOrId || (string)p.Attribute("ID") == nameOrId);

        public XElement Section(string name) => Store.Descendants(OneNs + "Section").First(p => (string)p.Attribute("name") == name);

        public static List<string> Names(XElement parent, string kind) =>
            parent.Elements(OneNs + kind).Select(e => (string)e.Attribute("name")).ToList();

        /// <summary>
        /// Takes the first element of any kind with that name and an ID, so a page and a section
        /// sharing a name resolve to whichever comes first.
        /// </summary>
        public string Id(string pageOrSectionName) =>
            (string)Store.Descendants().First(e => (string)e.Attribute("name") == pageOrSectionName && e.Attribute("ID") != null).Attribute("ID");

        /// <summary>
        /// Makes the named page or section current, and commands that act on the current page or
        /// notebook read it from there.
        /// </summary>
        public void NavigateTo(string name) => App.NavigateTo(Id(name), null, false);

        /// <summary>
        /// Calls the control's onAction handler, then waits until the UI thread has run it. Each
        /// modal form it opens goes to the next answer; without one, OK or Yes is clicked.
        /// </summary>
        public void Press(string controlId, params Action<Form>[] answers)
        {
            // Single throws unless exactly one button has this id. The handler named by onAction
            // is looked up on Connect and called with a control carrying the id.
            var button = Ribbon.Descendants(UiNs + "button").Single(b => (string)b.Attribute("id") == controlId);
            AddIn.GetType().GetMethod((string)button.Attribute("onAction")).Invoke(AddIn, new object[] { new Control(controlId) });
            // Answers are consumed in order, one per modal form seen.
            var queue = new Queue<Action<Form>>(answers);
            var anchor = (System.Windows.Forms.Control)UiThread.Anchor;
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                // Each poll runs on the UI thread through the anchor control, so forms are
                // inspected and clicked on the thread that owns them.
                bool busy = (bool)anchor.Invoke(new Func<bool>(() =>
                {
                    // Answers the last visible modal form but skips progress dialogs, which stay
                    // up while work runs.
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !(f is ProgressDialog));
                    if (form != null)
                    {
                        // Message boxes keep their text in a private field, and reading it records
                        // the message before the answer closes the form.
                        var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (text != null) Messages.Add((string)text.GetValue(form));
                        (queue.Count > 0 ? queue.Dequeue() : Ok)(form);
                    }
                    // The check runs inside the UI thread's message loop, so a feature or
                    // UndoCommand frame below it means the command is still running, paused in a
                    // nested modal loop.
                    return new StackTrace().GetFrames().Any(f => f.GetMethod()?.DeclaringType?.Namespace?.StartsWith("OneNoteGardeBex.Features") == true
                        || f.GetMethod()?.Name == "UndoCommand");
                }));
                if (!busy) break;
                // Fails the test once 60 seconds pass; otherwise it polls again after 30 ms.
                Assert.True(DateTime.UtcNow < deadline, controlId + " did not finish");
                Thread.Sleep(30);
            }
        }

        public string LastMessage => Messages.LastOrDefault();

        // ---- Answers ----

        public static void Ok(Form form) => ClickResult(form, DialogResult.OK, DialogResult.Yes);

        /// <summary>
        /// Declines with No, or with Cancel when the form has no No button.
        /// </summary>
        public static void No(Form form) => ClickResult(form, DialogResult.No, DialogResult.Cancel);

        /// <summary>
        /// Clicks the first button, in control order, whose DialogResult or text matches any of the
        /// given results; a form with no such button is closed instead.
        /// </summary>
        public static void ClickResult(Form form, params DialogResult[] results)
        {
            var button = All<Button>(form).FirstOrDefault(b => results.Any(r => b.DialogResult == r || b.Text == r.ToString()));
            if (button != null) button.PerformClick();
            else form.Close();
        }

        /// <summary>
        /// First throws if no button has exactly this text.
        /// </summary>
        public static void Click(Form form, string text) => All<Button>(form).First(b => b.Text == text).PerformClick();

        /// <summary>
        /// Depth-first walk that yields every descendant control of type T, each parent before its
        /// children.
        /// </summary>
        public static IEnumerable<T> All<T>(System.Windows.Forms.Control parent) where T : System.Windows.Forms.Control
        {
            foreach (System.Windows.Forms.Control c in parent.Controls)
            {
                if (c is T t) yield return t;
                foreach (var d in All<T>(c)) yield return d;
            }
        }

        /// <summary>Answers Mono's file, folder or colour dialog with the value and OK.</summary>
        public static Action<Form> Choose(object value) => form =>
        {
            // The form wraps a dialog held in its private owner field, and the dialog's type picks
            // the branch. Any other type falls through without doing anything.
            var dialog = form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            switch (dialog)
            {
                case FileDialog file:
                    // File dialogs expect a string array; one path is typed bare, several are
                    // typed quoted and space-separated.
                    var paths = (string[])value;
                    // The file type whose pattern names the first file's extension is chosen first.
                    var patterns = file.Filter.Split('|').Where((part, i) => i % 2 == 1).ToList();
                    int type = patterns.FindIndex(p => p.Contains("*" + Path.GetExtension(paths[0])));
                    // If no pattern matches, the dialog keeps its default type.
                    if (type >= 0) Field<ComboBox>(file, "fileTypeComboBox").SelectedIndex = type;
                    Field<ComboBox>(file, "fileNameComboBox").Text = paths.Length == 1 ? paths[0] : string.Join(" ", paths.Select(v => "\"" + v + "\""));
                    // Field reads these from the dialog's base type.
                    Field<Button>(file, "openSaveButton").PerformClick();
                    break;
                case FolderBrowserDialog folder:
                    // Folder and colour dialogs get the value set directly, and setting the form's
                    // DialogResult to OK closes it.
                    folder.SelectedPath = (string)value;
                    form.DialogResult = DialogResult.OK;
                    break;
                case ColorDialog color:
                    // Expects a Color; any other value throws on the cast.
                    color.Color = (Color)value;
                    form.DialogResult = DialogResult.OK;
                    break;
            }
        };

        /// <summary>
        /// Reads a private field declared on the owner's base type, not on the owner's own type.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().BaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        public void Dispose()
        {
            Array custom = new object[0];
            // Shuts the add-in down as the host would before removing the temp folder; errors from
            // the folder deletion are ignored.
            AddIn.OnBeginShutdown(ref custom);
            AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            try { Directory.Delete(Dir, true); } catch { }
        }

        /// <summary>
        /// Carries the pressed control's id to the onAction handler.
        /// </summary>
        private sealed class Control : IRibbonControl
        {
            public Control(string id) { Id = id; }
            public string Id { get; }
        }
    }
}

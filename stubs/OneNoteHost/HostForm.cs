// Stand-in for OneNote's window: loads the add-in through Connect, draws its ribbon from
// GetCustomUI with the callbacks the XML names, shows the notebooks and the current page, and
// lets the user pick the current page.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using OneNoteGardeBex.AddIn;
using OneNoteGardeBex.OneNote;

namespace OneNoteHost
{
    public class HostForm : Form, IRibbonUI
    {
        private static readonly XNamespace UiNs = "http://schemas.microsoft.com/office/2006/01/customui";
        private static readonly XNamespace OneNs = OneNoteApplication.OneNs;

        private readonly OneNoteApplication _app;
        private readonly Connect _addIn = new Connect();
        private readonly Dictionary<string, XElement> _controls = new Dictionary<string, XElement>();
        private readonly Dictionary<string, Button> _buttons = new Dictionary<string, Button>();
        private readonly ToolTip _tips = new ToolTip();
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 300, HideSelection = false };
        // A label, not a text box: Mono's text caret is shared by all threads, and the add-in's
        // dialogs draw it while this thread frees it.
        private readonly Label _page = new Label { AutoSize = true, UseMnemonic = false };
        private bool _refreshing;

        public HostForm(OneNoteApplication app)
        {
            _app = app;
            Text = "OneNote (stand-in)";
            Size = new Size(1200, 760);
            var pagePanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            pagePanel.Controls.Add(_page);
            Controls.Add(pagePanel);
            Controls.Add(_tree);

            Array custom = new object[0];
            _addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            var ribbon = XDocument.Parse(_addIn.GetCustomUI("Microsoft.OneNote")).Root;
            var tab = ribbon.Descendants(UiNs + "tab").FirstOrDefault();
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 130, AutoScroll = true, WrapContents = false };
            Controls.Add(bar);
            if (tab != null)
            {
                Text = Call<string>(tab, "getLabel") + " - OneNote (stand-in)";
                foreach (var group in tab.Elements(UiNs + "group"))
                {
                    int columns = (group.Elements(UiNs + "button").Count() + 1) / 2;
                    var box = new GroupBox { Text = Call<string>(group, "getLabel").Replace("&", "&&"), Size = new Size(columns * 116 + 12, 112) };
                    var panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
                    foreach (var button in group.Elements(UiNs + "button"))
                    {
                        string id = (string)button.Attribute("id");
                        var control = new Button { AutoSize = true, MinimumSize = new Size(110, 40), UseMnemonic = false, TextImageRelation = TextImageRelation.ImageBeforeText };
                        control.Click += (s, e) => Press(id);
                        _controls[id] = button;
                        _buttons[id] = control;
                        panel.Controls.Add(control);
                    }
                    box.Controls.Add(panel);
                    bar.Controls.Add(box);
                }
            }
            Call<object>(ribbon, "onLoad", this);
            Invalidate();
            // The buttons have grown to their labels; each group takes its wider row.
            foreach (GroupBox box in bar.Controls)
            {
                var row = box.Controls[0].Controls.Cast<Control>().ToList();
                int columns = (row.Count + 1) / 2;
                box.Width = Math.Max(row.Take(columns).Sum(b => b.Width + 6), row.Skip(columns).Sum(b => b.Width + 6)) + 12;
            }

            _tree.AfterSelect += (s, e) =>
            {
                if (!_refreshing && e.Node?.Tag is string id) _app.NavigateTo(id, null, false);
            };
            _app.Changed += (s, e) => { if (IsHandleCreated) BeginInvoke(new Action(RefreshView)); };
            RefreshView();
        }

        /// <summary>Calls the onAction method that the ribbon XML names for the control.</summary>
        public void Press(string controlId)
        {
            Call<object>(_controls[controlId], "onAction", new RibbonControl(controlId));
        }

        public new void Invalidate()
        {
            foreach (var id in _buttons.Keys) InvalidateControl(id);
        }

        public void InvalidateControl(string controlId)
        {
            if (!_buttons.ContainsKey(controlId)) return;
            if (InvokeRequired) { BeginInvoke(new Action(() => InvalidateControl(controlId))); return; }
            var xml = _controls[controlId];
            var button = _buttons[controlId];
            var control = new RibbonControl(controlId);
            button.Text = Call<string>(xml, "getLabel", control);
            button.Enabled = xml.Attribute("getEnabled") == null || Call<bool>(xml, "getEnabled", control);
            // Labels, enabled state, tips and the image are all read again on every invalidation.
            // Keytips and visibility callbacks are never asked for, unlike in Office.
            _tips.SetToolTip(button, Call<string>(xml, "getScreentip", control) + Environment.NewLine + Call<string>(xml, "getSupertip", control));
            var stream = Call<IStream>(xml, "getImage", control);
            if (stream != null) button.Image = new Bitmap(new MemoryStream(ReadAll(stream)));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Array custom = new object[0];
            _addIn.OnBeginShutdown(ref custom);
            _addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            base.OnFormClosed(e);
        }

        /// <summary>Invokes on Connect the callback that the attribute names, by reflection.</summary>
        private T Call<T>(XElement element, string attribute, object argument = null)
        {
            string method = (string)element.Attribute(attribute);
            if (method == null) return default(T);
            if (argument == null) argument = new RibbonControl((string)element.Attribute("id"));
            return (T)_addIn.GetType().GetMethod(method).Invoke(_addIn, new[] { argument });
        }

        private static byte[] ReadAll(IStream stream)
        {
            var result = new MemoryStream();
            var buffer = new byte[4096];
            var count = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
            try
            {
                while (true)
                {
                    stream.Read(buffer, buffer.Length, count);
                    int read = System.Runtime.InteropServices.Marshal.ReadInt32(count);
                    result.Write(buffer, 0, read);
                    if (read < buffer.Length) return result.ToArray();
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(count);
            }
        }

        /// <summary>Redraws the notebook tree and the current page's text from the store.</summary>
        private void RefreshView()
        {
            _refreshing = true;
            var store = _app.Snapshot();
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            AddNodes(_tree.Nodes, store);
            _tree.ExpandAll();
            _tree.SelectedNode?.EnsureVisible();
            _tree.EndUpdate();
            var page = store.Descendants(OneNs + "Page").FirstOrDefault(p => (string)p.Attribute("isCurrentlyViewed") == "true");
            _page.Text = page == null ? "" : (string)page.Attribute("name") + Environment.NewLine + Environment.NewLine
                + PageParser.Parse(page.ToString()).GetPlainText().Replace("\n", Environment.NewLine);
            _refreshing = false;
        }

        private void AddNodes(TreeNodeCollection nodes, XElement parent)
        {
            foreach (var child in parent.Elements().Where(c => c.Name.LocalName != "Notebooks" && c.Attribute("ID") != null && c.Attribute("name") != null))
            {
                string label = (string)child.Attribute("name");
                if ((string)child.Attribute("isSubPage") == "true") label = "    " + label;
                var node = nodes.Add(label);
                node.Tag = (string)child.Attribute("ID");
                if ((string)child.Attribute("isCurrentlyViewed") == "true" && child.Name.LocalName == "Page") _tree.SelectedNode = node;
                if (child.Name.LocalName != "Page") AddNodes(node.Nodes, child);
            }
        }

        private sealed class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id) { Id = id; }
            public string Id { get; }
        }
    }
}

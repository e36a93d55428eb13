/*
 * A fixed-size modal form that collects three rename texts and a checked list of page names, with
 * buttons that check or uncheck every entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OneNoteGardeBex.UI.ThemedControls
{
    /// <summary>
    /// Modal input for batch renaming: texts to remove, prepend and append, and the pages to
    /// rename, all checked at first. The properties read the controls, so callers read them after
    /// ShowDialog and before disposing.
    /// </summary>
    internal class RenameDialog : Form
    {
        private TextBox txtPrefix;
        private TextBox txtSuffix;
        private TextBox txtRemove;
        private CheckedListBox lstPages;

        public RenameDialog(IList<string> pageNames)
        {
            InitializeComponent();
            // Items keep the order of pageNames, so SelectedIndices maps back to that list by
            // position.
            foreach (var name in pageNames)
                lstPages.Items.Add(name, true);
        }

        public string PrefixText => txtPrefix.Text;
        public string SuffixText => txtSuffix.Text;
        public string RemoveText => txtRemove.Text;
        /// <summary>
        /// Indices of the checked entries in ascending list order; empty when the user unchecks
        /// them all.
        /// </summary>
        public List<int> SelectedIndices => lstPages.CheckedIndices.Cast<int>().ToList();

        private void InitializeComponent()
        {
            this.Text = Strings.Page_RenameTitle;
            this.ClientSize = new System.Drawing.Size(380, 400);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;

            var prefixLabel = new Label { Text = Strings.Page_RenamePrefix, Top = 12, Left = 12, AutoSize = true };
            txtPrefix = new TextBox { Top = 10, Left = 80, Width = 280 };
            var suffixLabel = new Label { Text = Strings.Page_RenameSuffix, Top = 42, Left = 12, AutoSize = true };
            txtSuffix = new TextBox { Top = 40, Left = 80, Width = 280 };
            var removeLabel = new Label { Text = Strings.Page_RenameRemove, Top = 72, Left = 12, AutoSize = true };
            txtRemove = new TextBox { Top = 70, Left = 80, Width = 280 };

            var selectLabel = new Label { Text = Strings.Page_RenameSelect, Top = 104, Left = 12, AutoSize = true };
            lstPages = new CheckedListBox { Top = 124, Left = 12, Width = 348, Height = 210, CheckOnClick = true };
            var btnSelectAll = new Button { Text = Strings.SelectAll, Top = 345, Left = 12, Width = 80 };
            var btnClearAll = new Button { Text = Strings.ClearAll, Top = 345, Left = 100, Width = 80 };
            btnSelectAll.Click += (s, e) => SetAllChecked(true);
            btnClearAll.Click += (s, e) => SetAllChecked(false);

            var btnOk = new Button { Text = Strings.OK, DialogResult = DialogResult.OK, Top = 345, Left = 210, Width = 70 };
            var btnCancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Top = 345, Left = 290, Width = 70 };
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;

            this.Controls.AddRange(new Control[] { prefixLabel, txtPrefix, suffixLabel, txtSuffix, removeLabel, txtRemove,
                selectLabel, lstPages, btnSelectAll, btnClearAll, btnOk, btnCancel });
        }

        private void SetAllChecked(bool check)
        {
            for (int i = 0; i < lstPages.Items.Count; i++)
                lstPages.SetItemChecked(i, check);
        }
    }
}

/*
 * Shows a marquee progress dialog whose Cancel button and window close both cancel one
 * CancellationTokenSource, which background work watches through Token. SetMessage and SetProgress
 * use Invoke when called off the UI thread. The first SetProgress call turns the bar from marquee
 * into a 0–100 block bar.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace OneNoteGardeBex.UI
{
    public class ProgressDialog : Form
    {
        private Label lblMessage;
        private ProgressBar progressBar;
        private Button btnCancel;
        private TableLayoutPanel tlp;
        /// <summary>
        /// Both the Cancel button and OnFormClosing cancel this source; a second Cancel on an
        /// already-cancelled source does nothing.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public ProgressDialog(string title, string message)
        {
            InitializeComponent();
            this.Text = title;
            lblMessage.Text = message;
            progressBar.Style = ProgressBarStyle.Marquee;
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.progressBar = new ProgressBar();
            this.btnCancel = new Button();
            this.tlp = new TableLayoutPanel();
            this.tlp.SuspendLayout();
            this.SuspendLayout();
            this.tlp.ColumnCount = 1;
            this.tlp.RowCount = 3;
            this.tlp.Dock = DockStyle.Fill;
            this.tlp.Padding = new Padding(12);
            this.tlp.Controls.Add(this.lblMessage, 0, 0);
            this.tlp.Controls.Add(this.progressBar, 0, 1);
            this.tlp.Controls.Add(this.btnCancel, 0, 2);
            this.lblMessage.Dock = DockStyle.Fill;
            this.lblMessage.Text = Strings.Processing;
            this.lblMessage.TextAlign = ContentAlignment.MiddleLeft;
            this.progressBar.Dock = DockStyle.Fill;
            this.progressBar.Height = 24;
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.btnCancel.Dock = DockStyle.Fill;
            this.btnCancel.Height = 30;
            this.btnCancel.Text = Strings.Cancel;
            this.btnCancel.Click += (s, e) =>
            {
                _cts.Cancel();
                this.Close();
            };
            this.ClientSize = new Size(380, 110);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Controls.Add(this.tlp);
            this.tlp.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>获取用于取消后台操作的 Token</summary>
        public CancellationToken Token => _cts.Token;

        /// <summary>更新进度弹窗显示的文案 (线程安全)</summary>
        public void SetMessage(string message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => lblMessage.Text = message));
                return;
            }
            lblMessage.Text = message;
        }

        /// <summary>将进度条切换为确定值 (0-100), 线程安全</summary>
        public void SetProgress(int percent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() =>
                {
                    progressBar.Style = ProgressBarStyle.Blocks;
                    // The value is clamped to the bar's default 0–100 range, so 150 becomes 100
                    // and -5 becomes 0.
                    progressBar.Value = Math.Min(100, Math.Max(0, percent));
                }));
                return;
            }
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = Math.Min(100, Math.Max(0, percent));
        }

        /// <summary>用户关闭弹窗(等效于取消)时中断后台任务</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // This also covers closing by the title bar or the Cancel button, so any close stops
            // the background work.
            _cts.Cancel();
            base.OnFormClosing(e);
        }
    }
}

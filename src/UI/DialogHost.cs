/*
 * Shows a CommonDialog modally over a throwaway, borderless 1x1 window placed far off-screen. The
 * host is shown with UiThread.Anchor as its owner, forced to the foreground, used as the dialog's
 * owner, then closed and disposed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OneNoteGardeBex.UI
{
    /// <summary>
    /// 给单个模态对话框 (CommonDialog.ShowDialog) 准备一个临时的宿主窗口。
    /// 本类提供一个隐藏、不显示在任务栏、位于屏幕外的 Form,
    /// 用它做 Owner 来弹出模态对话框。
    /// </summary>
    internal sealed class DialogHost : Form
    {
        public DialogHost()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(-32000, -32000);   // 远离屏幕, 用户看不到
            Size = new Size(1, 1);
            // Opacity 0 hides the host as well as the off-screen position.
            Opacity = 0;
            TopMost = true;
        }

        /// <summary>创建宿主窗口作为 owner, 通过它显示模态对话框</summary>
        public static DialogResult Show(CommonDialog dialog)
        {
            using (var host = new DialogHost())
            {
                host.Show(UiThread.Anchor);      // 以锚点窗口为父窗口(真正显示)
                ForceForeground.Apply(host);     // 强制该窗口到前台
                var result = dialog.ShowDialog(host);  // 以宿主窗口为 owner 展示模态对话框
                // The result is captured before closing, and the using block then disposes the
                // host.
                host.Close();
                return result;
            }
        }
    }
}

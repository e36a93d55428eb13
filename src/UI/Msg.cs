/*
 * Wraps MessageBox and modal Form display so each box or dialog is owned by UiThread.Anchor and
 * pushed to the foreground. Info, Warn, Error and Confirm all go through Show, which adds the
 * MB_SETFOREGROUND and MB_TOPMOST flags. ShowDialog instead joins this thread's input with the
 * foreground window's thread and forces activation once the form appears. ForceForeground.Apply
 * raises an existing Form the same way and is used by DialogHost. WindowWrapper lets a raw window
 * handle serve as an IWin32Window owner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OneNoteGardeBex.UI
{
    /// <summary>
    /// 在 OneNote 这种"后台 STA + 挂载面板"的场景下, MessageBox.Show(null, ...)
    /// 经常因没有合适的 owner 而让对话框出现在屏幕外(扩展屏/副屏)或被当前前台窗口遮挡。
    /// 本类将锚点窗口作为 owner 传给 MessageBox, 同时指定 MB_TOPMOST | MB_SETFOREGROUND
    /// 让对话框置顶并成为前台窗口。
    /// </summary>
    public static class Msg
    {
        /// <summary>
        /// The combined value is 0x50000; MessageBoxOptions has no named members for these two
        /// flags, hence the cast.
        /// </summary>
        private const MessageBoxOptions ForegroundTopmost =
            (MessageBoxOptions)(0x00010000 | 0x00040000);   // MB_SETFOREGROUND | MB_TOPMOST

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        /// <summary>
        /// Each box uses the anchor as owner and Button1 as the default; the returned DialogResult
        /// is the button the user clicked.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(UiThread.Anchor, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, ForegroundTopmost);
        }

        /// <summary>
        /// Info, Warn, Error and Confirm fall back to the app title when no caption is given.
        /// </summary>
        public static void Info(string text, string caption = null)
        {
            Show(text, caption ?? Strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void Warn(string text, string caption = null)
        {
            Show(text, caption ?? Strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void Error(string text, string caption = null)
        {
            Show(text, caption ?? Strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns true only for Yes; any other result gives false.
        /// </summary>
        public static bool Confirm(string text, string caption = null)
        {
            return Show(text, caption ?? Strings.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static DialogResult ShowDialog(Form form)
        {
            // These three settings overwrite whatever the caller set on the form before it is
            // shown.
            form.TopMost = true;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowInTaskbar = false;

            // When the foreground window belongs to another thread, this thread's input is
            // attached to it so the dialog can take the foreground, and detached once it has. On
            // the same thread no attach is needed, and the finally block only detaches when the
            // form never came up.
            uint fgThread = GetWindowThreadProcessId(GetForegroundWindow(), out _);
            uint currentThread = GetCurrentThreadId();
            bool attached = fgThread != currentThread;
            if (attached) AttachThreadInput(currentThread, fgThread, true);

            try
            {
                // The handler runs after the form's handle exists and the form is first displayed,
                // so SetForegroundWindow gets a real window. TopMost is set true and then false so
                // the form jumps above other windows without staying pinned there.
                form.Shown += (s, e) =>
                {
                    form.TopMost = true;
                    SetForegroundWindow(form.Handle);
                    form.BringToFront();
                    form.Activate();
                    form.TopMost = false;
                    if (attached) { AttachThreadInput(currentThread, fgThread, false); attached = false; }
                };
                // This blocks until the form closes. Each call adds another Shown handler to the
                // caller's form instance.
                return form.ShowDialog(UiThread.Anchor);
            }
            finally
            {
                if (attached) AttachThreadInput(currentThread, fgThread, false);
            }
        }
    }

    /// <summary>
    /// Holds a raw HWND wherever an IWin32Window owner is expected; it only stores the handle and
    /// does not create or release the window.
    /// </summary>
    internal sealed class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }
    }

    /// <summary>强制把窗口提升到屏幕最前方的工具类 (使用 Win32 API AttachThreadInput 绕过焦点限制)</summary>
    internal static class ForceForeground
    {
        private const int SW_SHOW = 5;

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>把窗口 (Form) 强行提升到所有进程中最前方</summary>
        public static void Apply(Form form)
        {
            // Null or disposed forms are skipped, since reading Handle on a disposed form would
            // throw.
            if (form == null || form.IsDisposed) return;
            try
            {
                // Reading Handle creates the native window if it does not exist yet.
                IntPtr hWnd = form.Handle;
                ShowWindow(hWnd, SW_SHOW);
                BringWindowToTop(hWnd);

                IntPtr hFore = GetForegroundWindow();
                // With no foreground window, or when the form already is the foreground window, a
                // plain SetForegroundWindow call is enough.
                if (hFore == IntPtr.Zero || hFore == hWnd)
                {
                    SetForegroundWindow(hWnd);
                    form.Activate();
                    return;
                }

                uint foreThread = GetWindowThreadProcessId(hFore, out _);
                uint currThread = GetCurrentThreadId();
                // Windows on the same thread share input state, so no attach is needed.
                if (foreThread == currThread)
                {
                    SetForegroundWindow(hWnd);
                    form.Activate();
                    return;
                }

                // Attaching this thread's input to the foreground thread lets SetForegroundWindow
                // work across threads. If the attach fails, the form is left with only the earlier
                // ShowWindow and BringWindowToTop calls.
                if (AttachThreadInput(currThread, foreThread, true))
                {
                    try
                    {
                        BringWindowToTop(hWnd);
                        SetForegroundWindow(hWnd);
                        form.Activate();
                    }
                    finally
                    {
                        // Detaching in finally means the two threads' input never stays joined,
                        // even if a call throws.
                        AttachThreadInput(currThread, foreThread, false);
                    }
                }
            }
            catch
            {
                /* 不影响主流程 */
            }
        }
    }
}

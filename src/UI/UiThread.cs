using System;
using System.Threading;
using System.Windows.Forms;
using OneNoteGardeBex.Logging;

namespace OneNoteGardeBex.UI
{
    /// <summary>
    /// The add-in's own STA thread with a message loop. Ribbon actions are posted here in order,
    /// and a hidden anchor form on this thread owns every dialog and message box.
    /// </summary>
    public static class UiThread
    {
        private static readonly object _gate = new object();
        private static Thread _thread;
        private static Form _anchor;

        /// <summary>The hidden window that owns dialogs and message boxes.</summary>
        public static IWin32Window Anchor => _anchor;

        public static void EnsureStarted()
        {
            lock (_gate)
            {
                if (_thread != null && _thread.IsAlive) return;
                using (var ready = new ManualResetEventSlim(false))
                {
                    _thread = new Thread(() =>
                    {
                        _anchor = new Form
                        {
                            ShowInTaskbar = false,
                            FormBorderStyle = FormBorderStyle.None,
                            Size = new System.Drawing.Size(1, 1),
                            Text = Strings.AppTitle
                        };
                        // Creating the handle without showing the form binds it to this thread,
                        // so BeginInvoke on it runs here.
                        IntPtr unused = _anchor.Handle;
                        ready.Set();
                        Application.Run();
                        _anchor.Dispose();
                        _anchor = null;
                    });
                    _thread.Name = "GardeBex UI";
                    _thread.IsBackground = true;
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.Start();
                    ready.Wait();
                }
            }
        }

        /// <summary>Queues the action on the UI thread; what it throws is logged.</summary>
        public static void Post(Action action)
        {
            EnsureStarted();
            _anchor.BeginInvoke(new Action(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.Error("UI action failed", ex);
                }
            }));
        }

        public static void Shutdown()
        {
            Thread thread;
            lock (_gate)
            {
                thread = _thread;
                _thread = null;
                if (thread == null) return;
                var anchor = _anchor;
                if (anchor != null && anchor.IsHandleCreated)
                    anchor.BeginInvoke(new Action(Application.ExitThread));
            }
            if (thread != Thread.CurrentThread) thread.Join(5000);
        }
    }
}

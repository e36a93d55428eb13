// Starts the stand-in OneNote: HostForm over the store file given first, copied from the sample
// notebooks when it does not exist; each control id given after it is pressed once the window
// is up, in order.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace OneNoteHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string store = args.Length > 0 ? args[0] : "notebooks.xml";
            if (!File.Exists(store))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleNotebooks.xml"), store);
            Application.EnableVisualStyles();
            var form = new HostForm(new OneNoteApplication(store));
            form.Shown += (s, e) => { foreach (var id in args.Skip(1)) form.Press(id); };
            // Mono's X11 driver: every scroll (the notebook tree, the page, the ribbon) copies the
            // area and then waits in XIfEvent for the X server's NoExpose answer. The add-in's UI
            // thread reads every event off the same X connection under XlibLock, and when it takes
            // that answer first, the wait never ends. This thread holds the lock while it handles
            // its messages, so the answer is left for it.
            var xlib = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11")?
                .GetField("XlibLock", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            if (xlib == null) { Application.Run(form); return; }
            lock (xlib) form.Show();
            while (form.Visible)
            {
                lock (xlib) Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}

// Starts the stand-in OneNote: HostForm over the store file given first, copied from the sample
// notebooks when it does not exist; each control id given after it is pressed once the window
// is up, in order.
using System;
using System.IO;
using System.Linq;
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
            Application.Run(form);
        }
    }
}

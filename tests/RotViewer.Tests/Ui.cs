using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RotViewer.Tests
{
    // Drives the main window as a user does: handlers are clicked, modal dialogs answered
    static class Ui
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        // Creates the main window as Program does, with the static state of a fresh start
        public static frmMain Start(string prm = "")
        {
            frmMain.BitMapsList = null;
            frmMain.ImgsList = null;
            frmMain.usealpha = false;
            frmMain.loadflipped = true;
            frmMain.ddsloaded = false;
            frmMain.ddstype = 0;
            Program.prm = prm;
            frmMain f = new frmMain();
            f.Show();
            Application.DoEvents();
            return f;
        }

        public static T Get<T>(frmMain f, string field)
        {
            return (T)typeof(frmMain).GetField(field, Any).GetValue(f);
        }

        // Picks the file in the open dialog of the given button
        public static List<string> Open(frmMain f, string handler, string path)
        {
            Get<OpenFileDialog>(f, "openROTFileDialog").FileName = path;
            return Click(f, handler);
        }

        public static int At(frmMain f, int x, int y)
        {
            return ((Bitmap)Get<PictureBox>(f, "pictureBox1").Image).GetPixel(x, y).ToArgb();
        }

        // Calls a handler of the form; every modal dialog it opens goes to answer, by default
        // its accept button is pressed. Returns what the dialogs showed: the text of a message
        // box (Mono keeps it in msgbox_text), the caption of any other dialog.
        public static List<string> Click(frmMain f, string handler, Action<Form> answer = null)
        {
            List<string> seen = new List<string>();
            Timer t = new Timer();
            t.Interval = 100;
            t.Tick += (s, e) =>
            {
                foreach (Form d in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (d == f || !d.Visible || !d.Modal) continue;
                    FieldInfo text = d.GetType().GetField("msgbox_text", Any);
                    seen.Add(text != null ? (string)text.GetValue(d) : d.Text);
                    if (answer != null) answer(d);
                    else ((Button)d.AcceptButton).PerformClick();
                }
            };
            t.Start();
            try
            {
                typeof(frmMain).GetMethod(handler, Any).Invoke(f, new object[] { f, EventArgs.Empty });
            }
            finally
            {
                t.Stop();
                t.Dispose();
            }
            return seen;
        }
    }
}

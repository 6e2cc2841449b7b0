/*
 * Starts the Windows Forms message loop with frmMain as the main window, after saving the first
 * command-line argument in prm.
 */
using System;
using System.Windows.Forms;

namespace RotViewer
{
    static class Program
    {
	public static string prm="";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string []args) 
   
        {
	    // Later arguments are ignored; prm stays empty without one.
	    if (args.Length > 0) prm=args[0];

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}

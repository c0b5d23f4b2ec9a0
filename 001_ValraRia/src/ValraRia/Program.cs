using System;
using System.Windows.Forms;

namespace ValraRia
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the installer.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmStartupForm());
        }
    }
}

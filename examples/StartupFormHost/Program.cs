using System;
using System.Windows.Forms;
using FenriLor;

namespace StartupFormHost
{
    /// <summary>
    /// Runs FenriLor's StartupForm tray as its host would. StartupForm reads this program's own
    /// command line: StartupFormHost.exe [job.ini]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new StartupForm());
        }
    }
}

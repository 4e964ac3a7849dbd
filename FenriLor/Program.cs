/*
 * Starts the program by taking the first command-line argument, if there is one, as an ini path.
 * It hands that path to ReadRegistry on a new ControllerApp, then runs a message loop with no main
 * form.
 */
using System;
using System.Windows.Forms;

namespace FenriLor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string _iniFileName = string.Empty;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string[] args = System.Environment.GetCommandLineArgs();
            ControllerApp cA = new ControllerApp();
            // args[0] is the executable's path.
            if (1 < args.Length)
                _iniFileName = args[1];
            cA.ReadRegistry(_iniFileName);
            //Application message loop.           
            Application.Run();
        }
    }
}

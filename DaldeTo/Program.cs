using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DaldeTo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The tray and FenriLor.exe read all three values once the key holds more than one.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\FenriLorTempValues");
            if (key.GetValue("IswebClient") == null) key.SetValue("IswebClient", "False");
            if (key.GetValue("isOnHold") == null) key.SetValue("isOnHold", "False");
            if (key.GetValue("Count") == null) key.SetValue("Count", 0, RegistryValueKind.DWord);
            key.Close();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DrameZoTray());
        }
    }
}

/*
 * Restores a per-user registry state (hold flag, web-client flag and indexed image and ini
 * entries) into ControllerObject's static members, passes the command-line argument to a
 * ControllerObject instance, then writes the possibly grown lists back to the registry and ends
 * the process. The Instance property hands out one shared ControllerApp.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace FenriLor
{
    class ControllerApp
    {
        #region Common

        public void ReadRegistry(string commandLineArgument)
        {
            // CreateSubKey opens the key or creates an empty one, so a first run gets a writable
            // key with no values.
            RegistryKey rKey = Registry.CurrentUser.CreateSubKey(@"Software\FenriLorTempValues");
            // With one value or none, the flags keep their "False" defaults and count stays 0, so
            // the restore loop below is skipped.
            if (rKey.ValueCount > 1)
            {
                isWebClient = rKey.GetValue("IswebClient").ToString();
                isHold = rKey.GetValue("isOnHold").ToString();
                // The cast needs Count stored as a DWord, which the write-back below ensures.
                count = (int)rKey.GetValue("Count");
                if (isWebClient == "False")
                {
                    ControllerObject.isWebClient = false;
                }
                else
                {
                    ControllerObject.isWebClient = true;
                }

                if (isHold == "True")
                {
                    ControllerObject.ishold = true;
                    ControllerObject.count = count;
                }
                else
                {
                    ControllerObject.ishold = false;
                }

            }
            // Only in hold mode are saved entries reloaded; for example Count 3 reads values "0",
            // "1", "2" and "i0", "i1", "i2".
            if (isHold == "True")
            {
                ControllerObject.ishold = true;


                //Get oldvalues
                for (int i = 0; i < count; i++)
                {
                    ControllerObject.imageArrayList.Add(rKey.GetValue(i.ToString()));
                    ControllerObject.iniArrayList.Add(rKey.GetValue("i" + i.ToString()));

                }

                ControllerObject.count = ControllerObject.imageArrayList.Count;

                // Set new values
                if (!String.IsNullOrEmpty(commandLineArgument)) controllerObject.ProcessArgument(commandLineArgument);
                else controllerObject.Dummy();
                // The argument may have added entries, so every list item is rewritten under its
                // index and Count is updated to match for the next run.
                for (int i = 0; i < ControllerObject.imageArrayList.Count; i++)
                {
                    rKey.SetValue(i.ToString(), ControllerObject.imageArrayList[i].ToString());

                }
                for (int i = 0; i < ControllerObject.iniArrayList.Count; i++)
                {
                    rKey.SetValue("i" + i.ToString(), ControllerObject.iniArrayList[i].ToString());
                }

                rKey.SetValue("Count", ControllerObject.imageArrayList.Count, RegistryValueKind.DWord);

            }
            else
            {
                //Process the command line argument
                if (!String.IsNullOrEmpty(commandLineArgument)) controllerObject.ProcessArgument(commandLineArgument);
                else controllerObject.Dummy();
            }
            // Mono saves the key when it is closed, not when the process is killed.
            rKey.Close();
            // Kill ends the process even if Exit leaves other threads or work running.
            Application.Exit();
            
            Process p=System.Diagnostics.Process.GetCurrentProcess();
            p.Kill();
            


        }



        public static ControllerApp Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once created, and the
                // locked test stops two threads that both saw null from each creating an instance.
                if (controllerApp == null)
                {
                    lock (syncRoot)
                    {
                        if (controllerApp == null)
                            controllerApp = new ControllerApp();
                    }
                }
                return controllerApp;
            }
        }
        #endregion
        /*Declarations*/
        #region Singleton
        static volatile ControllerApp controllerApp;
        private static object syncRoot = new Object();
        #endregion


        public string fileName = string.Empty;
        public string iniFileName = string.Empty;


        /// <summary>
        /// ProcessArgument runs on this instance, while the restored lists and flags sit in
        /// ControllerObject's static members.
        /// </summary>
        ControllerObject controllerObject = new ControllerObject();
        long _Compression = (long)System.Drawing.Imaging.EncoderValue.CompressionLZW;
        long _hRes = 100;
        long _vRes = 100;
        /// <summary>
        /// These defaults stay in effect when the registry key holds too few values.
        /// </summary>
        private string isWebClient = "False";
        private string isHold = "False";
        private int count = 0;

    }
}

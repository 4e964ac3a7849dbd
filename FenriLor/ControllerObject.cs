/*
 * Turns a print job, given as the path of an ini file, into a delivered image. ProcessArgument
 * reads the image path from the ini file's TIF section into ImgFileName. It then either runs the
 * web client executable beside this program or opens a mail message with the image attached, and
 * deletes image and ini file once delivery reports success. While ishold is set it adds both paths
 * to two parallel queues instead, which the two-argument overload later settles by delivering one
 * combined file. Flags, counter and queues are static, so every instance shares them.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Resources;
using System.IO;
using System.Collections;
using System.Windows.Forms;

namespace FenriLor
{
    public class ControllerObject
    {
        /// <summary>
        /// Backing field of ImgFileName. The ini readers fill it, and the parameterless
        /// LoadWebClient and addattachment read it. It stays empty until an ini file supplies a
        /// path.
        /// </summary>
        private string fileName = string.Empty;
        public const int SW_SHOWNORMAL = 1;
        public const int WM_COPYDATA = 0x4A;

        public const string def_TagWndTitle = "Your Virtual Printer Example Title";
        public const int def_TagWndMsgID = 0x8000;
        public const string def_ClipboardFormat = "Your Virtual Printer Example Clipboard Format";

        [DllImport("shell32.dll", EntryPoint = "ShellExecute", CharSet = CharSet.Auto)]
        extern public static IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParam, string lpDirectory, int nShowCmd);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);

        public string ImgFileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public uint dwData;
            public uint cbData;
            public IntPtr lpData;
        }

        public void Dummy()
        {

        }
        /// <summary>
        /// Loads ImgFileName from the ini file, then sends the image and deletes it once it is sent,
        /// or queues it with its ini path when on hold.
        /// </summary>
        public void ProcessArgument(string commandLineArgs)
        {
            string iniFile = commandLineArgs;
            // Must run before any branch below, because it sets ImgFileName, which is also
            // fileName. If the ini file has no FileCount, ImgFileName keeps its earlier value.
            LoadInfoFromIni(commandLineArgs);

            // Exactly one branch runs. Hold wins over the delivery choice, and without hold
            // isWebClient picks between the web client and mail.
            if (isWebClient && !ishold)
            {
                if (LoadWebClient())
                    DeleteFile(fileName, iniFile);
            }
            else if (!isWebClient && !ishold)
            {
                if (addattachment(ImgFileName))
                    DeleteFile(ImgFileName, iniFile);
            }
            else if(ishold)
            {
                count++;
                // The two lists stay parallel: entry i of each belongs to the same job, so they
                // must always grow together.
                imageArrayList.Add(ImgFileName);
                iniArrayList.Add(iniFile);
            }
        }

        /// <summary>
        /// Sends one merged file and, once it is sent, deletes every queued image with its ini file
        /// and the merged file, then resets the shared queue.
        /// </summary>
        public void ProcessArgument(string commandLineArgs, int i)
        {
            // If the web client fails, the else-if is still tested, but !isWebClient is false
            // there, so mail is not tried as a fallback.
            if (isWebClient && LoadWebClient(commandLineArgs))
            {
                // Held images and their ini files go first, then the combined file itself.
                DeleteFile(imageArrayList, iniArrayList);
                File.Delete(commandLineArgs);
            }
            else if (!isWebClient && addattachment(commandLineArgs))
            {
                DeleteFile(imageArrayList, iniArrayList);
                File.Delete(commandLineArgs);
            }
            // The queue is emptied whether or not delivery succeeded; after a failure the held
            // files stay on disk but are no longer listed.
            count = 0;
            imageArrayList = new ArrayList();
            iniArrayList = new ArrayList();
        }

        private bool LoadWebClient()
        {
            string filename = "\"" + fileName + "\"";
            //Load webclient and send the test file             
            Process p = new Process();
            p.StartInfo.Arguments = filename;
            p.StartInfo.FileName = Path.GetDirectoryName(Application.ExecutablePath) + "\\WebPrint.exe";
            p.Start();
            // Waits so that the exit code can be read; the calling thread blocks until the web
            // client ends.
            p.WaitForExit();
            // The web client exits with 0 only when it has sent the file.
            return p.ExitCode == 0;
        }
        private bool LoadWebClient(string commandlineArguments)
        {
            string filename = "\"" + commandlineArguments + "\"";
            //Load webclient and send the test file             
            Process p = new Process();
            p.StartInfo.Arguments = filename;
            p.StartInfo.FileName = Path.GetDirectoryName(Application.ExecutablePath) + "\\WebPrint.exe";
            p.Start();
            p.WaitForExit();
            // The web client exits with 0 only when it has sent the file.
            return p.ExitCode == 0;
        }
        /// <summary>
        /// False when the message could not be made, so that the caller keeps the files.
        /// </summary>
        private bool addattachment(string filename)
        {
            try
            {
                // Creating the COM Application object throws when Outlook is not registered, and
                // the catch turns that into false.
                Microsoft.Office.Interop.Outlook.Application Outlookapp = new
                     Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.MailItem oMsg = (Microsoft.Office.Interop.Outlook.MailItem)Outlookapp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                //Add attachment
                string sSource = filename;
                string sDisplayName = filename;
                int iPosition = 1;
                // olByValue attaches a copy of the file, so the caller can delete the original
                // afterwards.
                int iAttachType = (int)Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue;
                oMsg.Attachments.Add(sSource, iAttachType, iPosition, sDisplayName);
                
                oMsg.Display(true);
                return true;
            }
            catch (Exception)
            {
                MessageBox.Show("Microsoft Outlook is not installed."); 
                return false;
            }
        }

        /// <summary>
        /// Also overwrites ImgFileName. A missing key leaves it empty, because the default is "",
        /// and the method then returns 0 characters copied.
        /// </summary>
        private int LoadValueFromIni(string szIniFileName, string szKeyName, string szValueName)
        {
            StringBuilder returnedString = new StringBuilder(1024);
            int value = GetPrivateProfileString(szKeyName, szValueName, "", returnedString, 1024, szIniFileName);
            ImgFileName = returnedString.ToString();
            return value;
        }

        /// <summary>
        /// Reads FileCount, then File0 up to File(FileCount-1) in turn. Each read overwrites
        /// ImgFileName, so with FileCount 3 it ends holding File2. The buffer is reused, but
        /// ToString copies its contents on each pass.
        /// </summary>
        private int LoadFilesFromIni(string szIniFileName, string szKeyName)
        {
            StringBuilder returnedString = new StringBuilder(1024);
            string szValueName = "FileCount";
            // This is 0 when FileCount is absent, which skips the loop and leaves ImgFileName
            // unchanged.
            int fileCount = GetPrivateProfileInt(szKeyName, szValueName, 0, szIniFileName);

            for (int i = 0; i < fileCount; i++)
            {
                szValueName = "File" + i.ToString();
                GetPrivateProfileString(szKeyName, szValueName, "", returnedString, 1024, szIniFileName);
                ImgFileName = returnedString.ToString();
            }

            return fileCount;
        }
        private void LoadInfoFromIni(string szIniFileName)
        {
            string szKeyName = "TIF";

            LoadFilesFromIni(szIniFileName, szKeyName);

        }

        /// <summary>
        /// Deletes the image first, then the ini file. An IOException, such as a file still in use,
        /// is ignored; if it comes from the image, the ini file is not deleted either.
        /// </summary>
        private void DeleteFile(string fileName, string iniFileName)
        {
            try
            {
                File.Delete(fileName);
                // An empty path would make File.Delete throw, so a job without an ini path deletes
                // only the image.
                if (!String.IsNullOrEmpty(iniFileName))
                {
                    File.Delete(iniFileName);
                }
            }
            catch (IOException)
            {
            }
        }
        /// <summary>
        /// It deletes the held image files and their ini files.
        /// </summary>
        private void DeleteFile(ArrayList imagefileNames,ArrayList iniFileNames)
        {
            GC.Collect();
            try
            {
                for (int i = 0; i < imageArrayList.Count; i++)
                {
                    DeleteFile(imageArrayList[i].ToString(), iniArrayList[i].ToString());


                }
            }
            catch (IOException)
            {

            }
        }

        public static bool isWebClient = false;
        public static bool ishold = false;
        public static int count = 0;
        public static ArrayList imageArrayList = new ArrayList();
        public static ArrayList iniArrayList = new ArrayList();
    }
}

/*
 * Uploads the file named by the first argument, by HTTP POST, to the first fax server listed in
 * FServers.xml beside the program. Returns 0 on success, or 1 with the reason on standard error if
 * loading the settings or posting fails.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
using ZendaNo.Properties;

namespace GARTEVIO.WebPrint
{
    static class Program
    {
        /// <summary>
        /// Posts the file named on the command line to the first saved fax server.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            fServer server;
            try
            {
                // A list with no servers fails at index 0 and lands in the catch, just as a
                // missing or malformed file does.
                using (Stream settings = File.OpenRead(Path.Combine(Application.StartupPath, "FServers.xml")))
                    server = ((FServers)new XmlSerializer(typeof(FServers)).Deserialize(settings)).WelsaRixServer[0];
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(Resources.ErrConfigLoad + " " + ex.Message);
                return 1;
            }

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.UseDefaultCredentials = server.WindowsaAuthentication;
                    // With no command-line argument, args[0] throws here and the catch below
                    // returns 1.
                    client.UploadFile(server.WelsaRixServerUrl, "POST", args[0]);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(Resources.ErrFilePost + " " + ex.Message);
                return 1;
            }
            return 0;
        }
    }
}

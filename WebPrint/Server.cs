/*
 * Holds server settings, each a name, a URL and a Windows authentication flag, plus a container
 * holding a list of such entries; properties pass values through without checks.
 */
using System.Collections.Generic;
namespace WebPrint
{
    // to store serverconfig information
    public class fServer
    {
        /// <summary>
        /// Name and URL start as empty strings rather than null, so a default-constructed entry
        /// reads back empty strings until set.
        /// </summary>
        private string fxServerName = string.Empty;
        private string fxServerURL = string.Empty;
        private bool winAuth = false;

        public string WelsaRixServerUrl
        {
            get { return fxServerURL; }
            set { fxServerURL = value; }
        }

        public string WelsaRixServerName
        {
            get { return fxServerName; }
            set { fxServerName = value; }
        }

        public bool WindowsaAuthentication
        {
            get { return winAuth; }
            set { winAuth = value; }
        }

        public fServer()
        {
        }

        public fServer(string servername, string serverurl, bool winauth)
        {
            fxServerName = servername;
            fxServerURL = serverurl;
            winAuth = winauth;
        }
    }
    public class FServers
    {
        /// <summary>
        /// Starts as an empty list; the setter swaps in whatever list is given, including null.
        /// </summary>
        private List<fServer> WelsaRixSvr = new List<fServer>();

        public List<fServer> WelsaRixServer
        {
            get { return WelsaRixSvr; }
            set { WelsaRixSvr = value; }
        }

        public FServers()
        {
        }
    }

}

/*
 * Describes server entries, each a name, a URL and two authentication flags, plus a container
 * holding a list of them. Each property reads or writes its backing field directly, with no
 * checks. Constructors copy their arguments into those same fields. FServers exposes one list that
 * callers fill or replace.
 */
using System;
using System.Collections.Generic;

namespace GARTEVIO.WebPrint
{
    public class fServer
    {
        /// <summary>
        /// Name and URL start as empty strings, so a default-built entry reads back empty values
        /// rather than null.
        /// </summary>
        private String _fxServerName = String.Empty;
        private String _fxServerURL = String.Empty;

        public String WelsaRixServerUrl
        {
            get
            {
                return _fxServerURL;
            }
            set
            {
                _fxServerURL = value;
            }
        }

        public String WelsaRixServerName
        {
            get
            {
                return _fxServerName;
            }
            set
            {
                _fxServerName = value;
            }
        }

        /// <summary>
        /// Defaults to false until set by a constructor or the property.
        /// </summary>
        private bool _winAuth = false;

        public bool WindowsaAuthentication
        {
            get
            {
                return _winAuth;
            }
            set
            {
                _winAuth = value;
            }
        }

        private bool _sso = false;

        public bool SAMLSSO
        {
            get
            {
                return _sso;
            }
            set
            {
                _sso = value;
            }
        }

        public fServer()
        {
        }

        /// <summary>
        /// Arguments are stored as given, with null strings kept as null.
        /// </summary>
        public fServer(String servername, String serverurl, bool winauth, bool ssoSaml)
        {
            _fxServerName = servername;
            _fxServerURL = serverurl;
            _winAuth = winauth;
            _sso = ssoSaml;
        }

        /// <summary>
        /// Leaves the SAML flag at its false default.
        /// </summary>
        public fServer(String servername, String serverurl, bool winauth)
        {
            _fxServerName = servername;
            _fxServerURL = serverurl;
            _winAuth = winauth;
        }
    }

    public class FServers
    {
        /// <summary>
        /// Created up front, so the getter returns an empty list before any assignment.
        /// </summary>
        private List<fServer> WelsaRixSvr = new List<fServer>();
        public List<fServer> WelsaRixServer
        {
            get
            {
                return WelsaRixSvr;
            }
            // The setter swaps in the caller's list by reference, and may set it to null, which
            // later readers of WelsaRixServer would then receive.
            set
            {
                WelsaRixSvr = value;
            }
        } 
    }
}

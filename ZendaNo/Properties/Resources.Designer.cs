namespace ZendaNo.Properties
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZendaNo.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string cboAddNew
        {
            get
            {
                return ResourceManager.GetString("cboAddNew", resourceCulture);
            }
        }

        internal static string ErrApplicationError
        {
            get
            {
                return ResourceManager.GetString("ErrApplicationError", resourceCulture);
            }
        }

        internal static string ErrConfigLoad
        {
            get
            {
                return ResourceManager.GetString("ErrConfigLoad", resourceCulture);
            }
        }

        internal static string ErrDeserialize
        {
            get
            {
                return ResourceManager.GetString("ErrDeserialize", resourceCulture);
            }
        }

        internal static string ErrFilePost
        {
            get
            {
                return ResourceManager.GetString("ErrFilePost", resourceCulture);
            }
        }

        internal static string ErrLoadLang
        {
            get
            {
                return ResourceManager.GetString("ErrLoadLang", resourceCulture);
            }
        }

        internal static string ErrProfileDel
        {
            get
            {
                return ResourceManager.GetString("ErrProfileDel", resourceCulture);
            }
        }

        internal static string ErrProfileLoad
        {
            get
            {
                return ResourceManager.GetString("ErrProfileLoad", resourceCulture);
            }
        }

        internal static string ErrProfileSave
        {
            get
            {
                return ResourceManager.GetString("ErrProfileSave", resourceCulture);
            }
        }

        internal static string ErrSaveLang
        {
            get
            {
                return ResourceManager.GetString("ErrSaveLang", resourceCulture);
            }
        }

        internal static string frmEditServer
        {
            get
            {
                return ResourceManager.GetString("frmEditServer", resourceCulture);
            }
        }

        internal static string frmNewProfile
        {
            get
            {
                return ResourceManager.GetString("frmNewProfile", resourceCulture);
            }
        }

        internal static string frmNewServer
        {
            get
            {
                return ResourceManager.GetString("frmNewServer", resourceCulture);
            }
        }

        internal static string MsgAuthEmtpy
        {
            get
            {
                return ResourceManager.GetString("MsgAuthEmtpy", resourceCulture);
            }
        }

        internal static string MsgRemoveProfileConf
        {
            get
            {
                return ResourceManager.GetString("MsgRemoveProfileConf", resourceCulture);
            }
        }

        internal static string RemoveServer
        {
            get
            {
                return ResourceManager.GetString("RemoveServer", resourceCulture);
            }
        }

        internal static string RfsMsgInvalidUrl
        {
            get
            {
                return ResourceManager.GetString("RfsMsgInvalidUrl", resourceCulture);
            }
        }

        internal static string RfvMsgNoEmpty
        {
            get
            {
                return ResourceManager.GetString("RfvMsgNoEmpty", resourceCulture);
            }
        }

        internal static string StatConnection
        {
            get
            {
                return ResourceManager.GetString("StatConnection", resourceCulture);
            }
        }

        internal static string StatLogin
        {
            get
            {
                return ResourceManager.GetString("StatLogin", resourceCulture);
            }
        }

        internal static string StatReady
        {
            get
            {
                return ResourceManager.GetString("StatReady", resourceCulture);
            }
        }

        internal static string StatSave
        {
            get
            {
                return ResourceManager.GetString("StatSave", resourceCulture);
            }
        }

        internal static string StatSaved
        {
            get
            {
                return ResourceManager.GetString("StatSaved", resourceCulture);
            }
        }
    }
}

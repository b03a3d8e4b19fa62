using System;
using System.Configuration;
using System.Web.Hosting;

namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        /// <summary>Whether ErrorLog writes the stack trace of an exception.</summary>
        public static bool EXCEPTION_STACKTRACE_STATUS
        {
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"]); }
        }

        public static string ERROR_LOG_FOLDER
        {
            get { return GetFolderPath("ERROR_LOG_FOLDER"); }
        }

        /// <summary>A folder that appSettings names, a "~/" path mapped into the site.</summary>
        public static string GetFolderPath(string strKey)
        {
            string strFolder = ConfigurationManager.AppSettings[strKey];
            return strFolder.StartsWith("~") ? HostingEnvironment.MapPath(strFolder) : strFolder;
        }
    }
}

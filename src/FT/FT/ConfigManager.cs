/*
 * Reads settings from appSettings anew on each access: the grid's bulk order limit and the CSV
 * folder.
 */
using System;
using System.Configuration;
using FT.GenericBL;

namespace FT
{
    public static class ConfigManager
    {
        public static int CONST_MAX_BULKORDERALLWOEDINGRID
        {
            // A missing key gives 0, since Convert.ToInt32 of null is 0.
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["MAX_BULKORDER_ALLOWED_IN_GRID"]); }
        }

        /// <summary>Folder where CSV downloads are written before they are sent.</summary>
        public static string CSV_FOLDER_PATH
        {
            get { return GenericConfigManager.GetFolderPath("CSV_FOLDER_PATH"); }
        }
    }
}

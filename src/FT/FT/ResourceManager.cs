using System.Globalization;

namespace FT
{
    public static class ResourceManager
    {
        private static readonly System.Resources.ResourceManager objColumnNames =
            new System.Resources.ResourceManager("FT.Resources.ColumnNames", typeof(ResourceManager).Assembly);

        /// <summary>A column's header text for the current UI culture; an unknown name comes back as itself.</summary>
        public static string GetCultureSpecificNames(string strName)
        {
            return objColumnNames.GetString(strName, CultureInfo.CurrentUICulture) ?? strName;
        }
    }
}

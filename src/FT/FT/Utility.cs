using System.Web;

namespace FT
{
    public static class Utility
    {
        /// <summary>Whether the request comes from a mobile browser.</summary>
        public static bool IsMobileDevice()
        {
            string strUserAgent = HttpContext.Current.Request.UserAgent ?? string.Empty;
            return strUserAgent.Contains("Mobi") || strUserAgent.Contains("Android");
        }
    }
}

using System;
using System.Web.UI;

namespace FT
{
    public class BasePage : System.Web.UI.Page
    {
        public static string IMAGESFolder = "~/Images/";

        public bool IsInactiveUser
        {
            get { return string.Equals(SessionManager.GetLoggedinUser.UserStatus, "Inactive", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// A page that has sent a file (a download ends with Response.End) renders nothing more. Under Mono the
        /// ThreadAbortException of Response.End is at times lost in the first seconds after the application starts,
        /// and the page would otherwise write its HTML after the file.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (Response.ContentType == "text/html")
                base.Render(writer);
        }
    }
}

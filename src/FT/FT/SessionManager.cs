/*
 * Stores and reads the signed-in User in the current session under one key; reading gives null
 * when no User is stored.
 */
using System.Web;

namespace FT
{
    public static class SessionManager
    {
        private const string LOGGEDIN_USER = "LoggedinUser";

        public static User GetLoggedinUser
        {
            get { return HttpContext.Current.Session[LOGGEDIN_USER] as User; }
        }

        public static void SetLoggedinUser(User objUser)
        {
            HttpContext.Current.Session[LOGGEDIN_USER] = objUser;
        }
    }
}

// The sign-in stand-in. The broker's sign-in service is not part of this project: this module signs every
// session that has no user in as the one user that Web.config describes (appSettings "SignIn.*" and the
// "OF" connection string), and hands that user to FT.SessionManager. It checks no password.
using System;
using System.Configuration;
using System.Data;
using System.Web;
using FT;

namespace FTStubs
{
    public class SignInStandIn : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            app.PostAcquireRequestState += (sender, e) =>
            {
                if (HttpContext.Current.Session != null && SessionManager.GetLoggedinUser == null)
                    SessionManager.SetLoggedinUser(CreateUser());
            };
        }

        private static User CreateUser()
        {
            User objUser = new User();
            objUser.UserCode = ConfigurationManager.AppSettings["SignIn.UserCode"];
            objUser.ExchangesAllowed = ConfigurationManager.AppSettings["SignIn.ExchangesAllowed"];
            objUser.LoginMode = (int)Enum.Parse(typeof(LoginMode), ConfigurationManager.AppSettings["SignIn.LoginMode"]);
            objUser.UserStatus = ConfigurationManager.AppSettings["SignIn.UserStatus"];
            objUser.UserInfo.OFConString = ConfigurationManager.ConnectionStrings["OF"].ConnectionString;
            // "DELIVERY=CNC;INTRADAY=MIS": the template's product type = the name this user trades it under
            objUser.ProductTypeNameMaping = new DataTable();
            objUser.ProductTypeNameMaping.Columns.Add("TemplateProductType");
            objUser.ProductTypeNameMaping.Columns.Add("ProductType");
            foreach (string strPair in ConfigurationManager.AppSettings["SignIn.ProductTypes"].Split(';'))
                objUser.ProductTypeNameMaping.Rows.Add(strPair.Split('='));
            return objUser;
        }

        public void Dispose()
        {
        }
    }
}

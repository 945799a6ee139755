/*
 * Logs the user out. On first load, if a user object is in the session, it logs the logout,
 * disposes the object and clears the session key. It then signs out of forms authentication and
 * redirects to the logout address that the SSO service returns.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;

public partial class logout : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            if (Session["usr"] != null)
            {
                nUser usr1 = (nUser)Session["usr"];
                nLog.addLog(usr1.uid, "Logout", "", Page.Request.Url.ToString(), Session.SessionID);
                usr1.Dispose();
                Session["usr"] = null;
            }
        }

        // This runs on postbacks too, so the sign-out and redirect happen whether or not a session
        // user was found.
        FormsAuthentication.SignOut();

        pHub.sso.SSOAuthen sso = new pHub.sso.SSOAuthen();
        string ssoLogoutPage = sso.getSSOLogoutPage();
        sso.Dispose();

        Response.Redirect(ssoLogoutPage);
    }
}

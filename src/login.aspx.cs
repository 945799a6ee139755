using System;
using System.Web;
using System.Web.Security;

/// <summary>
/// Forms authentication's login page: sends the user to the sign-on service, takes back who signed
/// on, and lets in a user that the directory holds.
/// </summary>
public partial class login : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        pHub.sso.SSOAuthen sso = new pHub.sso.SSOAuthen();
        string ticket = Request.QueryString["ticket"];
        if (ticket == null)
        {
            // The sign-on page comes back to this address, ReturnUrl kept, with a ticket.
            string back = Request.Url.GetLeftPart(UriPartial.Path) + "?ReturnUrl=" + HttpUtility.UrlEncode(FormsAuthentication.GetRedirectUrl("", false));
            string loginPage = sso.getSSOLoginPage();
            sso.Dispose();
            Response.Redirect(loginPage + "?back=" + HttpUtility.UrlEncode(back));
        }

        string uid = sso.getAuthentication(ticket);
        sso.Dispose();

        nUser usr = new nUser(uid, "");
        if (usr.uid == "")
        {
            message.Text = usr.msg;
            return;
        }
        if (!usr.isDBuser) usr.addDBUser();
        else usr.updateDBUser();

        Session["usr"] = usr;
        nLog.addLog(usr.uid, "Login", "", Page.Request.Url.ToString(), Session.SessionID);
        FormsAuthentication.RedirectFromLoginPage(usr.uid, false);
    }
}

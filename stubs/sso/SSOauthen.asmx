<%@ WebService Language="C#" Class="SSOAuthen" %>
// Sign-on service stand-in for pHub: served by the same host as the site, at /ws. Its login page
// lets a user name himself and hands the site a ticket; getAuthentication trades the ticket for
// that user id once. It checks no password: it only stands in for the real sign-on service.
using System;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class SSOAuthen : WebService
{
    [WebMethod]
    public string getSSOLoginPage()
    {
        return new Uri(Context.Request.Url, "login.aspx").ToString();
    }

    [WebMethod]
    public string getSSOLogoutPage()
    {
        return new Uri(Context.Request.Url, "logout.aspx").ToString();
    }

    [WebMethod]
    public string getAuthentication(string ticket)
    {
        string uid = (string)Application["ticket:" + ticket];
        Application.Remove("ticket:" + ticket);
        return uid ?? "";
    }
}

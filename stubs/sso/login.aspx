<%@ Page Language="C#" %>
<%-- Sign-on service stand-in for pHub: the user types a user id and goes back to the page named
     by "back" with a ticket that SSOauthen.asmx's getAuthentication turns into that id. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string uid = Request.Form["uid"];
        if (Request.HttpMethod == "POST" && !String.IsNullOrEmpty(uid))
        {
            string ticket = Guid.NewGuid().ToString("N");
            Application["ticket:" + ticket] = uid.Trim();
            string back = Request.QueryString["back"];
            Response.Redirect(back + (back.Contains("?") ? "&" : "?") + "ticket=" + ticket);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign on</title></head>
<body>
<form id="form1" runat="server">
    <h3>Sign on</h3>
    User id: <input type="text" name="uid" autofocus="autofocus" /> <input type="submit" value="Sign on" />
</form>
</body>
</html>

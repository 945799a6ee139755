<%@ Page Language="C#" AutoEventWireup="true" Inherits="login" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>pHub sign-in</title><link rel="stylesheet" href="css/phub.css" /></head>
<body>
<form id="form1" runat="server">
<div class="page"><asp:Label ID="message" runat="server" CssClass="message" /> <a href="login.aspx">Sign in again</a></div>
</form>
</body>
</html>

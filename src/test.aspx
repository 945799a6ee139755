<%@ Page Language="C#" AutoEventWireup="true" Inherits="test" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Test</title><link rel="stylesheet" href="css/phub.css" /></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="message" runat="server" CssClass="message" Visible="false" />
<asp:GridView ID="GridView1" runat="server" CssClass="grid" />
</form>
</body>
</html>

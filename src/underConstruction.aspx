<%@ Page Language="C#" AutoEventWireup="true" Inherits="underConstruction" %>
<%@ Register TagPrefix="uc" TagName="menu" Src="~/menu.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Under construction</title><link rel="stylesheet" href="css/phub.css" /></head>
<body>
<form id="form1" runat="server">
<uc:menu ID="menu1" runat="server" />
<asp:Panel ID="Panel1" runat="server" CssClass="page">
    <asp:Label ID="Label1" runat="server" Text="This page is under construction." />
</asp:Panel>
</form>
</body>
</html>

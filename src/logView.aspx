<%@ Page Language="C#" AutoEventWireup="true" Inherits="logView" %>
<%@ Register TagPrefix="uc" TagName="menu" Src="~/menu.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Usage log</title>
    <link rel="stylesheet" href="css/phub.css" />
</head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<uc:menu ID="menu1" runat="server" />
<div class="page">
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<div class="query">
    <asp:Label ID="Label2" runat="server" Text="From" /> <asp:TextBox ID="startDateTextBox" runat="server" Width="90" />
    <asp:Label ID="Label3" runat="server" Text="to" /> <asp:TextBox ID="endDateTextBox" runat="server" Width="90" />
    <asp:Button ID="SearchLog" runat="server" Text="Search" OnClick="SearchLog_Click" />
</div>
<asp:Label ID="message" runat="server" CssClass="message" />
<table><tr>
    <td style="vertical-align:top"><asp:TreeView ID="TreeView1" runat="server" OnSelectedNodeChanged="TreeView1_SelectedNodeChanged" /></td>
    <td style="vertical-align:top"><asp:GridView ID="GridView1" runat="server" CssClass="grid" AllowPaging="true" PageSize="20" OnPageIndexChanging="GridView1_PageIndexChanging" /></td>
</tr></table>
</ContentTemplate>
</asp:UpdatePanel>
</div>
</form>
</body>
</html>

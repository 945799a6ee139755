<%@ Page Language="C#" AutoEventWireup="true" Inherits="InventorySummary" %>
<%@ Register TagPrefix="uc" TagName="menu" Src="~/menu.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Hub Inventory Summary</title>
    <link rel="stylesheet" href="css/phub.css" />
    <script src="js/phub.js"></script>
</head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<uc:menu ID="menu1" runat="server" />
<div class="page">
<asp:UpdatePanel ID="up1" runat="server">
<Triggers><asp:PostBackTrigger ControlID="download" /></Triggers>
<ContentTemplate>
<div class="query">
    Date: <asp:TextBox ID="summaryDate" runat="server" onclick="calendar(this)" Width="90" />
    <asp:CheckBox ID="isK" runat="server" Text="K" AutoPostBack="true" OnCheckedChanged="isK_CheckedChanged" />
    <asp:LinkButton ID="download" runat="server" Text="Download" OnClick="download_Click" />
</div>
<div class="title"><asp:Label ID="title" runat="server" /></div>
<asp:Label ID="message" runat="server" CssClass="message" Visible="false" />
<asp:GridView ID="grid1" runat="server" CssClass="grid" AutoGenerateColumns="false" OnDataBound="grid1_DataBound" OnRowDataBound="grid1_RowDataBound">
    <Columns>
        <asp:BoundField DataField="oem" HeaderText="OEM" />
        <asp:BoundField DataField="plant" HeaderText="Plant" />
        <asp:BoundField DataField="fcst" HeaderText="Current Period VMI Booking" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="inAmt" HeaderText="In" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="outAmt" HeaderText="Out" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="delta" HeaderText="Delta" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="fg_total" HeaderText="Total" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="fg_available" HeaderText="F.G. Available" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="fg_bal" HeaderText="Balance to Build" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="over12weeks" HeaderText="Over 12 Weeks" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="over8weeks" HeaderText="Over 8 Weeks" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="over6weeks" HeaderText="Over 6 Weeks" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="over4weeks" HeaderText="Over 4 Weeks" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="over2weeks" HeaderText="Over 2 Weeks" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="lessthen2weeks" HeaderText="Less then 2 Weeks" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="intransit" HeaderText="In Transit" DataFormatString="{0:N0}" />
        <asp:BoundField DataField="total" HeaderText="Total" DataFormatString="{0:N0}" />
    </Columns>
</asp:GridView>
</ContentTemplate>
</asp:UpdatePanel>
<div id="detail"></div>
</div>
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="index" %>
<%@ Register TagPrefix="uc" TagName="menu" Src="~/menu.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Hub Inventory Report</title>
    <link rel="stylesheet" href="css/phub.css" />
    <script src="js/phub.js"></script>
</head>
<body onload="loadpage2()">
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<uc:menu ID="menu1" runat="server" />
<div class="page">
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<Triggers><asp:PostBackTrigger ControlID="Download" /></Triggers>
<ContentTemplate>
<div class="query">
    <div>View:
        <asp:RadioButton ID="isOEM" runat="server" GroupName="view" Text="OEM" AutoPostBack="true" OnCheckedChanged="isOEM_CheckedChanged" />
        <asp:RadioButton ID="isCEM" runat="server" GroupName="view" Text="CEM" AutoPostBack="true" OnCheckedChanged="isOEM_CheckedChanged" />
        <asp:RadioButton ID="isPlant" runat="server" GroupName="view" Text="Plant" AutoPostBack="true" OnCheckedChanged="isOEM_CheckedChanged" />
    </div>
    <div>Calendar:
        <asp:RadioButton ID="fiscal" runat="server" GroupName="caltype" Text="Fiscal" AutoPostBack="true" OnCheckedChanged="fiscal_CheckedChanged" />
        <asp:RadioButton ID="calender" runat="server" GroupName="caltype" Text="Calendar" AutoPostBack="true" OnCheckedChanged="fiscal_CheckedChanged" />
    </div>
    <div>Timeline:
        <asp:Panel ID="fiscal_type_panel" runat="server" style="display:inline">
            <asp:RadioButton ID="FY" runat="server" GroupName="timeline" Text="Fiscal year" AutoPostBack="true" OnCheckedChanged="Radio_CheckedChanged" />
            <asp:RadioButton ID="Q" runat="server" GroupName="timeline" Text="Quarter" AutoPostBack="true" OnCheckedChanged="Radio_CheckedChanged" />
            <asp:RadioButton ID="P" runat="server" GroupName="timeline" Text="Period" AutoPostBack="true" OnCheckedChanged="Radio_CheckedChanged" />
        </asp:Panel>
        <asp:Panel ID="calender_type_panel" runat="server" style="display:inline">
            <asp:RadioButton ID="M" runat="server" GroupName="timeline" Text="Month" AutoPostBack="true" OnCheckedChanged="Radio_CheckedChanged" />
            <asp:RadioButton ID="D" runat="server" GroupName="timeline" Text="Date" AutoPostBack="true" OnCheckedChanged="Radio_CheckedChanged" />
            <asp:RadioButton ID="DP" runat="server" GroupName="timeline" Text="Daily" AutoPostBack="true" OnCheckedChanged="Radio_CheckedChanged" />
        </asp:Panel>
    </div>
    <div>From
        <asp:DropDownList ID="startFY" runat="server" /> <asp:DropDownList ID="startQP" runat="server" /> <asp:TextBox ID="startDate" runat="server" Width="90" />
        <asp:Label ID="toLabel" runat="server" Text="to" />
        <asp:DropDownList ID="endFY" runat="server" /> <asp:DropDownList ID="endQP" runat="server" /> <asp:TextBox ID="endDate" runat="server" Width="90" />
    </div>
    <div>
        <asp:DropDownList ID="no_type" runat="server" AutoPostBack="true" OnSelectedIndexChanged="type_SelectedIndexChanged">
            <asp:ListItem Text="Amount" Value="0" /><asp:ListItem Text="Qty" Value="1" />
        </asp:DropDownList>
        <asp:DropDownList ID="AmountType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="AmountType_SelectedIndexChanged">
            <asp:ListItem Text="LDP" Value="0" /><asp:ListItem Text="ACL" Value="1" />
        </asp:DropDownList>
        <asp:CheckBox ID="K_UON" runat="server" Text="K" />
        Target (<asp:Label ID="amount_qty" runat="server" Text="Amount" />): <asp:TextBox ID="hubTarget" runat="server" Text="5000000" Width="80" />
        <asp:Button ID="Query" runat="server" Text="Query" OnClick="Query_Click" />
        <asp:Button ID="Download" runat="server" Text="Download" OnClick="Download_Click" />
    </div>
</div>
<div class="title"><asp:Label ID="Label1" runat="server" /></div>
<asp:Label ID="Label2" runat="server" style="display:none" /><div id="lastDay"></div>
<asp:Label ID="message" runat="server" CssClass="message" />
<asp:GridView ID="GridView1" runat="server" CssClass="grid" />
</ContentTemplate>
</asp:UpdatePanel>
<div id="detail"></div>
</div>
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="indexAging" %>
<%@ Register TagPrefix="uc" TagName="menu" Src="~/menu.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Hub Aging Report</title>
    <link rel="stylesheet" href="css/phub.css" />
    <script src="js/phub.js"></script>
</head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<uc:menu ID="menu1" runat="server" />
<div class="page">
<div class="query">
    Date: <input type="text" id="agingDate" onclick="calendar(this)" style="width:90px" />
    <label><input type="radio" name="unit" checked="checked" /> USD</label>
    <label><input type="radio" name="unit" id="inK" /> K</label>
    <label><input type="radio" name="group" checked="checked" /> By OEM</label>
    <label><input type="radio" name="group" id="byPlant" /> By plant</label>
    <input type="button" value="Query" onclick="showStock(false)" />
</div>
<div id="result"></div>
<div id="detail"></div>
</div>
</form>
<script>var t = new Date(); byId('agingDate').value = (t.getMonth() + 1) + '/' + t.getDate() + '/' + t.getFullYear(); showStock(false);</script>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="test2" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Mail test</title></head>
<body><form id="form1" runat="server"><asp:Label ID="tmp" runat="server" /></form></body>
</html>

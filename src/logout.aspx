<%@ Page Language="C#" AutoEventWireup="true" Inherits="logout" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sign out</title></head>
<body><form id="form1" runat="server"></form></body>
</html>

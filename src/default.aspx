<%@ Page Language="C#" AutoEventWireup="true" Inherits="pHub._Default" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>pHub</title></head>
<body><form id="form1" runat="server"></form></body>
</html>

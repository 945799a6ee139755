<%@ Page Language="C#" %>
<%-- Sign-on service stand-in for pHub: the page that ends a sign-on. --%>
<!DOCTYPE html>
<html>
<head><title>Signed out</title></head>
<body><h3>You have signed out.</h3><a href="/">Sign on again</a></body>
</html>

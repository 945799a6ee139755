<%@ WebService Language="C#" Class="aging" %>

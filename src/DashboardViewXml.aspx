<%@ Page Language="C#" AutoEventWireup="true" Inherits="DashboardViewXml" %>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="menu" %>
<div class="menu">
    <a href="index.aspx">Hub Inventory</a>
    <a href="indexIn.aspx">Hub In</a>
    <a href="indexOut.aspx">Hub Out</a>
    <a href="index_cem.aspx">Hub Inventory/CEM</a>
    <a href="InventorySummary.aspx">Summary</a>
    <a href="indexAging.aspx">Aging</a>
    <a href="IndexOversit.aspx">Over-sit</a>
    <a href="logView.aspx">Usage log</a>
    <a href="logout.aspx">Sign out</a>
</div>

<%@ WebHandler Language="C#" CodeBehind="menu.ashx.cs" Class="obdalia.admin.page.ashx.menu.menu" %>

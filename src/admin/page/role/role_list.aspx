<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="role_list.aspx.cs" Inherits="obdalia.admin.page.role.role_list" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>权限列表</title>
</head>
<body>
    <form id="form1" runat="server">
        权限名称：<asp:TextBox ID="txtRoleName" runat="server" />
        <a href="role_edit.aspx">添加权限</a>
    </form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="admin_list.aspx.cs" Inherits="obdalia.admin.page.admin.admin_list" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>管理员列表</title>
</head>
<body>
    <form id="form1" runat="server">
        管理员名称：<asp:TextBox ID="txtAdminName" runat="server" />
        角色：<asp:DropDownList ID="ddlRoleId" runat="server" />
        <a href="admin_edit.aspx">添加管理员</a>
    </form>
</body>
</html>

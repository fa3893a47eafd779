<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="admin_edit.aspx.cs" Inherits="obdalia.admin.page.admin.admin_edit" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>管理员编辑</title>
</head>
<body>
    <form id="adminForm" runat="server">
        <p>名称：<asp:TextBox ID="txtAdminName" runat="server" /></p>
        <p>角色：<asp:DropDownList ID="ddlRoleId" runat="server" /></p>
        <p>密码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" />
        <a href="admin_list.aspx">返回</a>
    </form>
</body>
</html>

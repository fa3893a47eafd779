<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="login.aspx.cs" Inherits="obdalia.admin.page.login" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>登录</title>
</head>
<body>
    <form id="loginForm" runat="server">
        <p>用户名：<asp:TextBox ID="txtAdminName" runat="server" /></p>
        <p>密码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <asp:Button ID="btnSubmit" runat="server" Text="登录" OnClick="btnSubmit_Click" />
    </form>
</body>
</html>

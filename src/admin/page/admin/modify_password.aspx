<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="modify_password.aspx.cs" Inherits="obdalia.admin.page.admin.modify_password" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>修改密码</title>
</head>
<body>
    <form id="modifyPasswordForm" runat="server">
        <p>旧密码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
        <p>新密码：<asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /></p>
        <p>确认新密码：<asp:TextBox ID="txtNewPasswordConfirm" runat="server" TextMode="Password" /></p>
        <asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" />
    </form>
</body>
</html>

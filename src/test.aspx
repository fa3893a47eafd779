<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="test.aspx.cs" Inherits="obdalia.testClient" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>test</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="lblVerificationCode" runat="server" />
    </form>
</body>
</html>

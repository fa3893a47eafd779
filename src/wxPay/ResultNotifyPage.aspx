<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WxPay.ResultNotify.cs" Inherits="obdalia.wxPay.ResultNotifyPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>ResultNotify</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>

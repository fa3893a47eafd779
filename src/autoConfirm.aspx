<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="autoConfirm.aspx.cs" Inherits="obdalia.autoConfirm" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>autoConfirm</title>
</head>
<body>
</body>
</html>

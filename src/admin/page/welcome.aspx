<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="welcome.aspx.cs" Inherits="obdalia.admin.page.welcome" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>欢迎</title>
</head>
<body>
    <h1>欢迎使用后台管理系统</h1>
    <a href="admin/admin_list.aspx">管理员管理</a>
    <a href="role/role_list.aspx">权限管理</a>
    <a href="admin/modify_password.aspx">修改密码</a>
</body>
</html>

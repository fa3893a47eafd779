<%@ WebHandler Language="C#" CodeBehind="operLog.ashx.cs" Class="obdalia.admin.page.ashx.operLog.operLog" %>

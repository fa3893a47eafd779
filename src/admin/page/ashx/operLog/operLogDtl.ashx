<%@ WebHandler Language="C#" CodeBehind="operLogDtl.ashx.cs" Class="obdalia.admin.page.ashx.operLog.operLogDtl" %>

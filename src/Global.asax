<%@ Application Codebehind="Global.asax.cs" Inherits="obdalia.WebApiApplication" Language="C#" %>

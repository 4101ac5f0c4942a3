<%@ Application Codebehind="Global.asax.cs" Inherits="Server.WebApiApplication" Language="C#" %>

<%@ Application Codebehind="Global.asax.cs" Inherits="GARDANIX.Web.WebApiApplication" Language="C#" %>

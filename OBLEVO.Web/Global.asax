<%@ Application Codebehind="Global.asax.cs" Inherits="OBLEVO.Web.MvcApplication" Language="C#" %>

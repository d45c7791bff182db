<%@ Application Codebehind="Global.asax.cs" Inherits="QUAROREX.WebSite.MvcApplication" Language="C#" %>

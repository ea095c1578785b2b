<%@ Application Codebehind="Global.asax.cs" Inherits="NorvoDor.B2B.Web.MvcApplication" Language="C#" %>

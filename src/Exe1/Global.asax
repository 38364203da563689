<%@ Application Codebehind="Global.asax.cs" Inherits="Exe1.WebApiApplication" Language="C#" %>

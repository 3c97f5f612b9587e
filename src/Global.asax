<%@ Application Codebehind="Global.asax.cs" Inherits="Elvevan.WebApiApplication" Language="C#" %>

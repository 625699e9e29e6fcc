<%@ Application Codebehind="Global.asax.cs" Inherits="MVCMongo.MvcApplication" Language="C#" %>

<%@ Application Inherits="WelveRio.WebApiApplication" Language="C#" %>

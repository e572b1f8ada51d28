<%@ Application Inherits="Allabex.MCUB.MvcApplication" Language="C#" %>

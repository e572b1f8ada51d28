<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title><%: ViewData["title"] %></title>
</head>
<body style="margin:0">
    <iframe id="reportFrame" src="<%= ViewData["url"] %>" frameborder="0" style="width:100%;height:98vh"></iframe>
</body>
</html>

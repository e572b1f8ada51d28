<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<% var menuitem = (Allabex.MCUB.Models.MenuItem)ViewData["menuitem"];
   var module = (Allabex.MCUB.Models.Module)ViewData["module"];
   ViewData["isMainMenu"] = module.MenuItem.Id == Allabex.MCUB.Models.Menu.GetMenuMainItemId(); %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title><%: module.Title %></title>
    <% Html.RenderPartial("Scripts"); %>
</head>
<body>
    <% if (menuitem != null) { %><h3><a href="<%= Url.Content("~/Page/Menu/" + menuitem.Id) %>"><%: menuitem.Title %></a></h3><% } %>
    <p><% Html.RenderPartial("Period"); %> | <% Html.RenderPartial("MainContainers"); %></p>
    <% Html.RenderPartial("ModuleBlock", module); %>
</body>
</html>

<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<% var diagram = (Allabex.MCUB.Models.Diagram)ViewData["Diagram"];
   ViewData["color"] = diagram.ColumnColor;
   ViewData["barsId"] = diagram.ContainerName; %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title><%: diagram.Title %></title>
</head>
<body>
    <h4><%: diagram.Title %></h4>
    <p class="axes"><%: diagram.AxisXTitle %> / <%: diagram.AxisYTitle %></p>
    <% Html.RenderPartial("Bars", diagram.Data.SelectMany(t => t.TableData).Select(x => new KeyValuePair<string, decimal>(x.Key, (decimal)x.Value))); %>
</body>
</html>

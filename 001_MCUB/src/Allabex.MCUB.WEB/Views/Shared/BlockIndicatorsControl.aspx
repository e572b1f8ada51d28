<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<% var indicators = (Allabex.MCUB.Models.Indicators)ViewData["indicators"]; %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>Контрольная панель</title>
</head>
<body>
<% if (indicators.Data.Count == 0) { %>
    <p>Нет данных за период</p>
<% } else { %>
    <table class="indicators" border="1" cellspacing="0" cellpadding="3">
        <tr><th>Показатель</th><% foreach (var day in indicators.Data) { %><th><%: day.Key.ToString("dd.MM.yyyy") %></th><% } %></tr>
        <% foreach (var line in indicators.Data[0].Value) { %>
        <tr id="indicator_<%: line.Key %>">
            <td><%: line.Value["ShortName"] %>
                <% if ((string)line.Value["Itemization"] == "1") { %><a href="<%= Url.Content("~/Page/SumItemization/" + line.Key) %>" target="_blank">[расшифровка]</a><% } %>
                <a href="<%= Url.Content("~/Page/DiagramCP/" + line.Key) %>" target="_blank">[диаграмма]</a></td>
            <% foreach (var day in indicators.Data) { var cell = day.Value.FirstOrDefault(x => x.Key == line.Key).Value; %>
                <td style="text-align:right"><%: cell == null || cell["Value"] is DBNull ? "" : Convert.ToDecimal(cell["Value"]).ToString("N2") %></td>
            <% } %>
        </tr>
        <% } %>
    </table>
<% } %>
</body>
</html>

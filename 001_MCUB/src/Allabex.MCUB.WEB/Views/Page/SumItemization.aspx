<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.IndicatorItemization>" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title><%: Model.Title %></title>
</head>
<body>
    <h3>Расшифровка: <%: Model.Title %></h3>
    <table class="itemization" border="1" cellspacing="0" cellpadding="3">
    <% if (Model.Data.Count > 0) { %>
        <tr><% foreach (var column in Model.Data[0].Keys) { %><th><%: column %></th><% } %></tr>
    <% } %>
    <% foreach (var row in Model.Data) { %>
        <tr><% foreach (var value in row.Values) { %><td><%: value is decimal ? ((decimal)value).ToString("N2") : value %></td><% } %></tr>
    <% } %>
    </table>
    <p>Итого по документам: <b id="sumTotal"><%: Model.sumTotal.ToString("N2") %></b>; значение показателя: <b id="sumInDoc"><%: Model.sumInDoc.ToString("N2") %></b></p>
</body>
</html>

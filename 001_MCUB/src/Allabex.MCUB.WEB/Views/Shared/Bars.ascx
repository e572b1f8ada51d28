<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<IEnumerable<KeyValuePair<string, decimal>>>" %>
<%-- Столбчатая диаграмма простым HTML: подпись, полоса, значение --%>
<% decimal max = Model.Select(x => Math.Abs(x.Value)).DefaultIfEmpty(0).Max(); string color = ViewData["color"] as string ?? "#3366cc"; %>
<table class="bars" id="<%: ViewData["barsId"] ?? "bars" %>">
<% foreach (var bar in Model) { %>
    <tr><td><%: bar.Key %></td>
        <td style="width:300px"><div style="background:<%: color %>;height:14px;width:<%= max == 0 ? 0 : (int)(Math.Abs(bar.Value) * 300 / max) %>px"></div></td>
        <td style="text-align:right"><%: bar.Value.ToString("N2") %></td></tr>
<% } %>
</table>

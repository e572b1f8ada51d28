<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Allabex.MCUB.Models.DocumentList>" %>
<%-- Страница списка документов: поля, выбранные администратором, отметки ЭЦП и открытия, печать и первичные образы --%>
<table class="doclist" border="1" cellspacing="0" cellpadding="3">
    <tr>
        <th></th>
        <% foreach (var code in Model.FieldCodes) { %><th><%: Model.FieldNames[code] %></th><% } %>
        <% if (Model.HasEDS) { %><th>ЭЦП</th><% } %>
        <% if (Model.HasOD) { %><th>Открыт</th><% } %>
        <th></th>
    </tr>
    <% foreach (var item in Model.Items) { var link = item.Data["link"]; %>
    <tr id="doc<%: link %>">
        <td><input type="checkbox" class="docCheck" value="<%: link %>" /></td>
        <% foreach (var code in Model.FieldCodes) { var value = item.Data[Model.FieldNames[code]]; %>
            <td><%: value is DateTime ? ((DateTime)value).ToString("dd.MM.yyyy") : value is decimal ? ((decimal)value).ToString("N2") : value %></td>
        <% } %>
        <% if (Model.HasEDS) { %><td class="eds"><%: item.EDS == true ? "Подписан" : "" %></td><% } %>
        <% if (Model.HasOD) { %><td class="od"><%: item.OD == true ? "Открыт" : "" %></td><% } %>
        <td><a href="<%= Url.Content("~/Document/PrintDoc/" + Model.ModuleElementId + "?link=" + link) %>" target="_blank">Печать</a>
            <a href="javascript:showSources(<%: link %>)">Образы</a><div id="sources<%: link %>"></div></td>
    </tr>
    <% } %>
</table>
<div class="pager">Страница <%= Model.Page %> из <%= Model.PageCount %> (документов: <%= Model.Total %>):
    <% for (int page = 1; page <= Model.PageCount; page++) { %>
        <% if (page == Model.Page) { %><b><%= page %></b><% } else { %><a href="javascript:showPage(<%= page %>)"><%= page %></a><% } %>
    <% } %>
</div>

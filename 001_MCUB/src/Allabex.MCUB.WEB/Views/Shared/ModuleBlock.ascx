<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Allabex.MCUB.Models.Module>" %>
<%-- Модуль: заголовок, кнопки и элементы; HTML и ссылки выводятся на месте, остальные элементы грузятся со своего адреса --%>
<div class="module" id="module<%= Model.Id %>"<%= Model.Height > 0 ? " style=\"height:" + Model.Height + "px;overflow:auto\"" : "" %>>
    <div class="moduleTitle"><%: Model.Title %>
        <% foreach (var button in Allabex.MCUB.Models.ModuleButton.GetModuleButtons(Model, (bool)ViewData["isMainMenu"])) { %>
            <a class="moduleButton" href="<%= button.Action %>" title="<%: button.Image %>">[<%: System.IO.Path.GetFileNameWithoutExtension(button.Image) %>]</a>
        <% } %>
    </div>
    <% foreach (var element in Model.Elements) { %>
        <div class="element" id="element<%= element.Id %>">
        <% if (element.Type == Allabex.MCUB.Models.ModuleElementsTypes.HTML) { %>
            <%= element.Value %>
        <% } else if (element.Type == Allabex.MCUB.Models.ModuleElementsTypes.Link) { %>
            <a href="<%: element.Value %>" target="_blank"><%: element.Title %></a>
        <% } else { %>
            <iframe src="<%= Url.Content("~/ModuleElement/" + element.Type + "/" + element.Id) %>" frameborder="0"
                style="width:<%= element.Width > 0 ? element.Width + "px" : "100%" %>;height:<%= element.Height > 0 ? element.Height : 300 %>px"></iframe>
        <% } %>
        </div>
    <% } %>
</div>

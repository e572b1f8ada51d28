<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<%-- Контейнеры главной страницы, куда AddToMain копирует модуль --%>
Модули на главную в контейнер
<select id="mainContainer">
<% foreach (var c in (List<Allabex.MCUB.Models.Container>)ViewData["MainMenuContainers"]) { %>
    <option value="<%= c.Id %>">Контейнер№<%= c.Orders %></option>
<% } %>
</select>

<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>

<asp:Content ID="Title" ContentPlaceHolderID="TitleContent" runat="server"><%: ((Allabex.MCUB.Models.MenuItem)ViewData["menuitem"]).Title %></asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <% var menuitem = (Allabex.MCUB.Models.MenuItem)ViewData["menuitem"];
       ViewData["isMainMenu"] = menuitem.Id == Allabex.MCUB.Models.Menu.GetMenuMainItemId(); %>
    <h2 id="menuTitle"><%: menuitem.Title %></h2>
    <p>
        <a href="javascript:AddFavorite(<%= menuitem.Id %>)">В избранное</a>
        | <% Html.RenderPartial("MainContainers"); %>
    </p>
    <table class="containers" style="width:100%"><tr>
    <% foreach (var container in menuitem.Template.Containers) { %>
        <td class="container" id="container<%= container.Id %>" style="width:<%= container.Width %>%; vertical-align:top">
        <% foreach (var module in container.Modules) Html.RenderPartial("ModuleBlock", module); %>
        </td>
    <% } %>
    </tr></table>
</asp:Content>

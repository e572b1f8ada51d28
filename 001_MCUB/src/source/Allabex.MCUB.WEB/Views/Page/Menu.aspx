<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>

<asp:Content ID="Title" ContentPlaceHolderID="TitleContent" runat="server"><%: ((Allabex.MCUB.Models.MenuItem)ViewData["menuitem"]).Title %></asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <% var menuitem = (Allabex.MCUB.Models.MenuItem)ViewData["menuitem"]; %>
    <h2 id="menuTitle"><%: menuitem.Title %></h2>
    <table class="containers" style="width:100%"><tr>
    <% foreach (var container in menuitem.Template.Containers) { %>
        <td class="container" id="container<%= container.Id %>" style="width:<%= container.Width %>%; vertical-align:top">
        <% foreach (var module in container.Modules) { %>
            <div class="module" id="module<%= module.Id %>">
                <div class="moduleTitle"><%: module.Title %></div>
            </div>
        <% } %>
        </td>
    <% } %>
    </tr></table>
</asp:Content>

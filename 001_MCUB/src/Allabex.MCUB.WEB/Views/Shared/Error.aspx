<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage<System.Web.Mvc.HandleErrorInfo>" %>

<asp:Content ID="Title" ContentPlaceHolderID="TitleContent" runat="server">Ошибка</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Произошла ошибка при обработке запроса</h2>
    <% if (Model != null) { %>
        <p class="validation-summary-errors"><%: Model.Exception.Message %></p>
    <% } %>
    <p>Служба поддержки: <%: Allabex.MCUB.Base.Constants.AuthorPhone %>, <%: Allabex.MCUB.Base.Constants.AuthorEmail %></p>
    <p><a href="<%: Url.Content("~/") %>">На главную</a></p>
</asp:Content>

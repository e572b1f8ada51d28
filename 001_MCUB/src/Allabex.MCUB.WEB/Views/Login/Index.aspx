<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage" %>

<asp:Content ID="Title" ContentPlaceHolderID="TitleContent" runat="server">Вход в систему</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Вход в систему</h2>
    <%: Html.ValidationSummary() %>
    <form method="post" action="<%: Url.Action("Index", "Login") %>">
        <p><label for="user">Пользователь</label><br /><input type="text" id="user" name="user" value="<%: ViewData["user"] %>" /></p>
        <p><label for="password">Пароль</label><br /><input type="password" id="password" name="password" /></p>
        <input type="hidden" id="ScrWidth" name="ScrWidth" />
        <input type="hidden" id="ScrHeight" name="ScrHeight" />
        <p><input type="submit" value="Войти" /></p>
    </form>
    <script type="text/javascript">
        document.getElementById('ScrWidth').value = screen.width;
        document.getElementById('ScrHeight').value = screen.height;
    </script>
</asp:Content>

<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.Menu>" %>

<asp:Content ID="Title" ContentPlaceHolderID="TitleContent" runat="server">Параметры</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Параметры</h2>
    <% string mainMenu = Allabex.MCUB.Base.GetParam("MainMenu", "0"), cpType = Allabex.MCUB.Base.GetParam("ControlPanelType", "0"); %>
    <p>Главное меню
        <select id="mainMenu">
        <% foreach (var item in Model.MenuList.Where(x => !x.IsFolder)) { %>
            <option value="<%= item.Id %>"<%= item.Id.ToString() == mainMenu ? " selected" : "" %>><%: item.Title %></option>
        <% } %>
        </select></p>
    <p>Тип контрольной панели
        <select id="cpType">
            <option value="0"<%= cpType == "0" ? " selected" : "" %>>Отчет о кассовых поступлениях и выбытиях (0512884)</option>
            <option value="1"<%= cpType == "1" ? " selected" : "" %>>Выписка из лицевого счета (0531775)</option>
        </select></p>
    <p><label><input type="checkbox" id="twitter"<%= Allabex.MCUB.Base.GetParam("TwitterDisable", "0") == "1" ? " checked" : "" %> /> Отключить Twitter</label></p>
    <input type="button" value="Сохранить" onclick="saveParams()" />
    <script type="text/javascript">
        function saveParams() {
            mcubAjax('GET', 'Ajax/SaveParams', { cpType: document.getElementById('cpType').value, mainMenu: document.getElementById('mainMenu').value,
                twitter: document.getElementById('twitter').checked ? 1 : 0 }, function () { alert('Параметры сохранены'); });
        }
    </script>
</asp:Content>

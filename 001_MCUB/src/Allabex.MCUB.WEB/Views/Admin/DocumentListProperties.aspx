<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.Document>" %>

<asp:Content ID="Title" ContentPlaceHolderID="TitleContent" runat="server">Поля списков документов</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Поля списков документов</h2>
    <p>Вид документов
        <select id="docCode" onchange="showFields()">
            <option value="">Выберите вид документов</option>
        <% foreach (var doc in Model.SelectedDocuments) { %>
            <option value="<%: doc.Key %>"><%: doc.Value %></option>
        <% } %>
        </select></p>
    <div id="fields"></div>
    <input type="button" value="Сохранить" onclick="saveFields()" />
    <script type="text/javascript">
        // поля приходят плоским списком троек: отмечено (0/1), код, название
        function showFields() {
            mcubAjax('GET', 'Dictionary/GetDocumentFields', { server: '', db: '', docCode: document.getElementById('docCode').value }, function (data) {
                var html = '';
                for (var i = 0; i + 2 < data.length; i += 3)
                    html += '<label><input type="checkbox" class="field" value="' + data[i + 1] + '"' + (data[i] == '1' ? ' checked' : '') + ' /> '
                        + data[i + 2] + '</label><br/>';
                document.getElementById('fields').innerHTML = html;
            });
        }
        function saveFields() {
            var checks = document.querySelectorAll('input.field:checked'), fields = [];
            for (var i = 0; i < checks.length; i++) fields.push(checks[i].value);
            mcubAjax('GET', 'Ajax/SaveDocListProps', { fields: fields.join(','), docCode: document.getElementById('docCode').value },
                function () { alert('Поля сохранены'); });
        }
    </script>
</asp:Content>

<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.DocumentList>" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title><%: ((Allabex.MCUB.Models.ModuleElement)ViewData["ModuleElement"]).Title %></title>
    <% Html.RenderPartial("Scripts"); %>
    <script type="text/javascript">
        var moduleElementId = <%= Model.ModuleElementId %>;

        // Загружает страницу списка документов
        function showPage(page) {
            var xhr = new XMLHttpRequest();
            xhr.open('GET', mcubRoot + 'Document/List?moduleElementId=' + moduleElementId + '&page=' + page, true);
            xhr.onreadystatechange = function () {
                if (xhr.readyState == 4 && xhr.status == 200) document.getElementById('doclist').innerHTML = xhr.responseText;
            };
            xhr.send(null);
        }

        // Первичные образы документа
        function showSources(link) {
            mcubAjax('GET', 'Ajax/GetDocSources', { MenuId: moduleElementId, DocId: link }, function (list) {
                var html = list.length ? '' : 'Нет образов';
                for (var i = 0; i < list.length; i++)
                    html += '<a href="' + mcubRoot + 'Document/Source?moduleElementId=' + moduleElementId + '&docId=' + link + '&id=' + list[i].Id
                        + '" target="_blank">' + list[i].Filename + '</a> ' + list[i].Date + (list[i].HasSign ? ' (ЭЦП)' : '') + '<br/>';
                document.getElementById('sources' + link).innerHTML = html;
            });
        }
    </script>
</head>
<body>
    <div id="doclist"><% Html.RenderPartial("DocTable", Model); %></div>
</body>
</html>

<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>Выписка по счету</title>
    <style>.row_sum td { font-weight: bold; } .accstate_table td, .accstate_table th { border: 1px solid #999; padding: 2px 4px; }</style>
    <% Html.RenderPartial("Scripts"); %>
    <script type="text/javascript">
        // Вызывается словарем счетов при выборе счета и корреспондента
        function accStateSelect(account, corr) {
            mcubAjax('GET', 'Ajax/GetAccStateHtml', { id: <%= ViewData["ModuleElementId"] %>, sdate: document.getElementById('sdate').value, account: account, corr: corr },
                function (r) { document.getElementById('accstate').innerHTML = r.Data; });
        }
    </script>
</head>
<body>
    <p>Состояние на <input type="text" id="sdate" value="<%: ((DateTime)ViewData["Date"]).ToString("dd.MM.yyyy") %>" /></p>
    <iframe src="<%= Url.Content("~/Dictionary/AccStateDict?id=" + ViewData["ModuleElementId"]) %>" frameborder="0" style="width:100%;height:220px"></iframe>
    <div id="accstate"></div>
</body>
</html>

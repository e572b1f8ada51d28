<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title>Счета</title>
    <% Html.RenderPartial("Scripts"); %>
    <script type="text/javascript">
        // Счета и корреспонденты выписки постранично, с поиском по счету или корреспонденту
        function showDict(page) {
            mcubAjax('POST', 'Dictionary/AccStateDictData', { id: '<%: Request["id"] ?? "80" %>', qtype: document.getElementById('qtype').value,
                query: document.getElementById('query').value, rp: 10, page: page }, function (r) {
                    var html = '<table border="1" cellspacing="0"><tr><th>Счет</th><th>Корреспондент</th><th>Полное наименование</th></tr>';
                    for (var i = 0; i < r.rows.length; i++)
                        html += '<tr><td><a href="javascript:parent.accStateSelect(' + r.rows[i].cell[3] + ',' + r.rows[i].cell[4] + ')">' + r.rows[i].cell[0]
                            + '</a></td><td>' + r.rows[i].cell[1] + '</td><td>' + r.rows[i].cell[2] + '</td></tr>';
                    html += '</table>';
                    for (var p = 1; p <= Math.ceil(r.total / 10); p++)
                        html += p == r.page ? ' <b>' + p + '</b>' : ' <a href="javascript:showDict(' + p + ')">' + p + '</a>';
                    document.getElementById('dict').innerHTML = html;
                });
        }
    </script>
</head>
<body onload="showDict(1)">
    <select id="qtype"><option value="CACCOUNT">Счет</option><option value="CORR_SNAME">Корреспондент</option></select>
    <input type="text" id="query" /> <input type="button" value="Найти" onclick="showDict(1)" />
    <div id="dict"></div>
</body>
</html>

<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.DiagramCP>" %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title><%: Model.Title %></title>
    <% Html.RenderPartial("Scripts"); %>
    <script type="text/javascript">
        // Значения показателя за выбранный период
        function showPeriod(period) {
            mcubAjax('GET', 'Ajax/DiagramData', { Code: '<%: Model.Code %>', Period: period }, function (r) {
                var max = 0, html = '';
                for (var i = 0; i < r.data.length; i++) max = Math.max(max, Math.abs(r.data[i]));
                for (var i = 0; i < r.data.length; i++)
                    html += '<tr><td>' + r.cats[i] + '</td><td style="width:300px"><div style="background:#3366cc;height:14px;width:'
                        + (max ? Math.round(Math.abs(r.data[i]) * 300 / max) : 0) + 'px"></div></td><td style="text-align:right">' + r.data[i].toFixed(2) + '</td></tr>';
                document.getElementById('bars').innerHTML = html;
            });
        }
    </script>
</head>
<body>
    <h3><%: Model.Title %></h3>
    <p>Период: <select onchange="showPeriod(this.value)">
        <option value="0">неделя</option><option value="1">месяц</option><option value="2">2 месяца</option>
        <option value="3">квартал</option><option value="6">полгода</option><option value="12">год</option>
    </select> по <%: Model.InitialDate.ToString("dd.MM.yyyy") %></p>
    <% Html.RenderPartial("Bars", Model.Data.OrderBy(x => x.Key).Select(x => new KeyValuePair<string, decimal>(x.Key.ToString("dd.MM.yyyy"), x.Value))); %>
</body>
</html>

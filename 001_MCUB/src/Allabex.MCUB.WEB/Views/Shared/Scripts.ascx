<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<%-- модуль ЭЦП браузера; здесь его заменяет заглушка stubs/Eds (см. README) --%>
<script type="text/javascript" src="<%= Url.Content("~/eds/eds-plugin.js") %>"></script>
<script type="text/javascript">
    var mcubRoot = '<%= Url.Content("~/") %>';

    // Запрос к действию сайта; ответ JSON передается в done
    function mcubAjax(method, action, params, done) {
        var query = [];
        for (var key in params) query.push(encodeURIComponent(key) + '=' + encodeURIComponent(params[key]));
        var xhr = new XMLHttpRequest();
        var url = mcubRoot + action + (method == 'GET' && query.length ? '?' + query.join('&') : '');
        xhr.open(method, url, true);
        xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        xhr.onreadystatechange = function () {
            if (xhr.readyState != 4) return;
            if (xhr.status != 200) { alert('Ошибка запроса ' + action); return; }
            if (done) done(JSON.parse(xhr.responseText));
        };
        xhr.send(method == 'POST' ? query.join('&') : null);
    }

    function AddFavorite(id) { mcubAjax('GET', 'Ajax/AddFavorite', { id: id }, function () { location.reload(); }); }
    function DelFavorite(id) { mcubAjax('GET', 'Ajax/DelFavorite', { id: id }, function () { location.reload(); }); }
    function PutToMain(id) { mcubAjax('GET', 'Ajax/PutToMain', { id: id }, function () { location.href = mcubRoot; }); }

    // Копирует модуль в выбранный контейнер главной страницы
    function AddToMain(moduleId) {
        var select = document.getElementById('mainContainer');
        mcubAjax('GET', 'Ajax/AddModuleToMain', { moduleId: moduleId, containerId: select.value }, function (r) { alert(r.Message); });
    }

    // Убирает модуль с главной страницы
    function DeleteFromMain(link, moduleId) {
        mcubAjax('GET', 'Ajax/DeleteModuleFromMain', { moduleId: moduleId }, function (r) { alert(r.Message); location.reload(); });
    }

    // Форма периода и текущей даты (значения - из заголовка страницы)
    function showPeriodForm() {
        var period = document.getElementById('period'), form = document.getElementById('periodForm');
        if (!form) {
            form = document.createElement('div');
            form.id = 'periodForm';
            form.style.cssText = 'position:fixed;top:60px;left:240px;background:#fff;border:1px solid #2d5f8b;padding:10px';
            form.innerHTML = 'Начало <input type="text" id="periodBegin" size="10" /> конец <input type="text" id="periodEnd" size="10" /> '
                + 'текущая дата <input type="text" id="periodCurrent" size="10" /> <input type="button" value="Установить" onclick="setPeriod()" />';
            document.body.appendChild(form);
        }
        document.getElementById('periodBegin').value = period.getAttribute('data-begin');
        document.getElementById('periodEnd').value = period.getAttribute('data-end');
        document.getElementById('periodCurrent').value = period.getAttribute('data-current');
        form.style.display = 'block';
    }
    function setPeriod() {
        mcubAjax('GET', 'Ajax/SetPeriodAndDate', { begin: document.getElementById('periodBegin').value, end: document.getElementById('periodEnd').value,
            current: document.getElementById('periodCurrent').value }, function () { location.reload(); });
    }

    // Подписывает ЭЦП документы, отмеченные в списках документов страницы
    function signSelectedDocuments() {
        var frames = document.getElementsByTagName('iframe');
        for (var i = 0; i < frames.length; i++) {
            var match = /\/ModuleElement\/DocumentList\/(\d+)/.exec(frames[i].src);
            if (!match) continue;
            var frame = frames[i], links = [];
            var checks = frame.contentWindow.document.querySelectorAll('input.docCheck:checked');
            for (var k = 0; k < checks.length; k++) links.push(checks[k].value);
            if (!links.length) continue;
            if (typeof EdsPlugin == 'undefined') { alert('Не установлен модуль ЭЦП'); return; }
            (function (frame, meid, links) {
                mcubAjax('GET', 'Ajax/SignGetTexts', { links: links.join(','), meid: meid }, function (texts) {
                    var signed = [], signs = [];
                    for (var t = 0; t < texts.length; t++) { signed.push(texts[t].Key); signs.push(EdsPlugin.sign(texts[t].Value)); }
                    mcubAjax('POST', 'Ajax/SignSetSigns', { links: signed.join(','), signs: signs.join(','), meid: meid }, function (r) {
                        alert(r.errmsg.replace(/<[^>]*>/g, ''));
                        frame.contentWindow.location.reload();
                    });
                });
            })(frame, match[1], links);
            return;
        }
        alert('Не выбраны документы для подписи');
    }
</script>

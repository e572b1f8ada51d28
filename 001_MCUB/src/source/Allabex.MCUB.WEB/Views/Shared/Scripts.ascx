<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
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
</script>

<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.Master" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.Menu>" %>

<asp:Content ID="Title" ContentPlaceHolderID="TitleContent" runat="server">Администрирование меню</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Администрирование меню</h2>
    <table style="width:100%"><tr>
        <td style="width:45%; vertical-align:top">
            <ul id="menuTree"><%= Model.GetMenuTree(0) %></ul>
        </td>
        <td style="vertical-align:top">
            <div id="selected">Выберите узел дерева</div>
            <div id="editPanel"></div>
            <hr />
            <p>Создать: <input type="text" id="newName" />
                <input type="button" value="Раздел" onclick="createNode('Menu')" />
                <input type="button" value="Модуль в контейнере" onclick="createNode('Module')" />
                <input type="button" value="Элемент в модуле" onclick="createNode('Element')" /></p>
            <p><input type="button" value="Удалить выбранный узел" onclick="deleteNode()" /></p>
            <p>Переместить выбранный узел в <select id="moveParent"></select> перед <select id="moveBefore"></select>
                <input type="button" value="Переместить" onclick="moveNode()" /></p>
        </td>
    </tr></table>

    <script type="text/javascript">
        // выбранный узел: тип (Menu, Container, Module, Element), его ид и li дерева
        var sel = null;

        function select(type, id, liId, menuId, html) {
            sel = { type: type, id: id, li: document.getElementById(liId), menuId: menuId };
            document.getElementById('selected').innerHTML = 'Выбрано: ' + sel.li.firstChild.innerHTML;
            document.getElementById('editPanel').innerHTML = html;
            fillMove();
        }

        function showMenuItem(id) { mcubAjax('GET', 'Ajax/GetMenuByID', { menuId: id }, function (html) { select('Menu', id, 'id' + id, id, html); }); }
        function showContainers(menuId, containerId) {
            mcubAjax('GET', 'Ajax/GetContainerByID', { menuID: menuId, containerID: containerId }, function (html) { select('Container', containerId, 'id' + menuId + '_' + containerId, menuId, html); });
        }
        function showModule(id) { mcubAjax('GET', 'Ajax/GetModuleByID', { moduleId: id }, function (html) { select('Module', id, 'id_mod' + id, 0, html); }); }
        function showElement(id) { mcubAjax('GET', 'Ajax/GetElementByID', { elementId: id }, function (html) { select('Element', id, 'id_elem' + id, 0, html); }); }

        function val(id) { return document.getElementById(id).value; }

        function SaveMenuItem() {
            mcubAjax('GET', 'Ajax/SaveMenuItem', { id: val('idControl'), name: val('nameControl'), isFolder: document.getElementById('typeControl').checked,
                ico: val('iconControl'), templID: val('templateControl') }, function () { location.reload(); });
        }
        function SaveModule() {
            mcubAjax('GET', 'Ajax/SaveModule', { id: val('idControl'), name: val('nameControl'), height: val('heightControl') }, function () { location.reload(); });
        }
        function SaveElement() {
            mcubAjax('POST', 'Ajax/SaveElement', { id: val('idControl'), name: val('nameControl'), type: val('typeControl'), height: val('heightControl'),
                width: val('widthControl'), serv: val('servControl'), db: val('dbControl'), value: val('valueControl') }, function () { location.reload(); });
        }

        // Выбор значения элемента: отчет, вид документов или выписка по счету - из списков системы Бюджет
        var picker = { 1: 'GetAllowedReports', 4: 'GetAllowedDocuments', 6: 'GetAllowedAccStates' };
        function admin_me_value_change(page) {
            var action = picker[val('typeControl')];
            if (!action) { alert('Для этого типа элемента значение вводится вручную'); return; }
            var box = document.getElementById('dialog_select');
            if (!document.getElementById('pickQuery'))
                box.innerHTML = 'Поиск: <select id="pickType"><option value="Name">по названию</option><option value="Code">по коду</option></select> '
                    + '<input type="text" id="pickQuery" /> <input type="button" value="Найти" onclick="admin_me_value_change(1)" /><div id="pickRows"></div>';
            mcubAjax('POST', 'Dictionary/' + action, { server: val('servControl'), db: val('dbControl'), qtype: val('pickType'), query: val('pickQuery'), rp: 10, page: page || 1 },
                function (r) {
                    var html = '<table border="1" cellspacing="0">';
                    for (var i = 0; i < r.rows.length; i++)
                        html += '<tr><td><a href="javascript:pickValue(\'' + r.rows[i].id + '\')">' + r.rows[i].id + '</a></td><td>' + r.rows[i].cell.join('</td><td>') + '</td></tr>';
                    html += '</table>';
                    for (var p = 1; p <= Math.ceil(r.total / 10); p++)
                        html += p == r.page ? ' <b>' + p + '</b>' : ' <a href="javascript:admin_me_value_change(' + p + ')">' + p + '</a>';
                    document.getElementById('pickRows').innerHTML = html;
                });
        }
        function pickValue(value) { document.getElementById('valueControl').value = value; }

        function createNode(type) {
            var name = val('newName');
            if (type == 'Menu') mcubAjax('GET', 'Ajax/CreateMenuItem', { nodeName: name }, function () { location.reload(); });
            else if (type == 'Module' && sel && sel.type == 'Container')
                mcubAjax('GET', 'Ajax/CreateModule', { moduleName: name, contID: sel.id, menuID: sel.menuId }, function () { location.reload(); });
            else if (type == 'Element' && sel && sel.type == 'Module')
                mcubAjax('GET', 'Ajax/CreateElement', { elemName: name, moduleID: sel.id }, function () { location.reload(); });
            else alert(type == 'Module' ? 'Выберите контейнер' : 'Выберите модуль');
        }

        function deleteNode() {
            if (!sel || sel.type == 'Container') { alert('Выберите раздел, модуль или элемент'); return; }
            mcubAjax('GET', 'Ajax/Delete' + (sel.type == 'Menu' ? 'MenuItem' : sel.type), { nodeId: sel.id }, function (r) {
                if (r === -1) alert('Нельзя удалить: в разделе есть подчиненные пункты');
                else if (r === -2) alert('Нельзя удалить: в разделе есть модули');
                else if (r === false) alert('Нельзя удалить: в модуле есть элементы');
                else location.reload();
            });
        }

        // куда можно переместить: раздел - в корень или папку, модуль - в контейнер, элемент - в модуль
        function parentClass() { return sel.type == 'Menu' ? 'typeFolder' : sel.type == 'Module' ? 'typeContainer' : 'typeModule'; }
        function parentLi(li) { var p = li.parentNode.parentNode; return p.tagName == 'LI' ? p : null; }

        function fillMove() {
            var parents = document.getElementById('moveParent');
            parents.innerHTML = sel.type == 'Menu' ? '<option value="id0">(корень)</option>' : '';
            var items = document.getElementById('menuTree').getElementsByTagName('li');
            for (var i = 0; i < items.length; i++)
                if (items[i].className == parentClass())
                    parents.innerHTML += '<option value="' + items[i].id + '">' + items[i].firstChild.innerHTML + '</option>';
            parents.onchange = fillBefore;
            fillBefore();
        }

        function fillBefore() {
            var before = document.getElementById('moveBefore');
            before.innerHTML = '<option value="-1">(в конец)</option>';
            var parent = document.getElementById(val('moveParent'));
            var list = parent ? parent.getElementsByTagName('ul')[0] : document.getElementById('menuTree');
            if (!list) return;
            for (var li = list.firstChild; li; li = li.nextSibling)
                if (li.tagName == 'LI' && li != sel.li)
                    before.innerHTML += '<option value="' + li.id + '">' + li.firstChild.innerHTML + '</option>';
        }

        function moveNode() {
            var old = parentLi(sel.li);
            mcubAjax('GET', 'Ajax/ModifyMenuAfterMoveNode', { menuID: sel.li.id, oldParent: old ? old.id : 'id0', newParent: val('moveParent'),
                position: 0, shiftedNodeID: val('moveBefore'), cssClass: sel.li.className }, function () { location.reload(); });
        }
    </script>
</asp:Content>

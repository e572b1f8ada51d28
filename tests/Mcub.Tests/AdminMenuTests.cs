/*
 * Exercises the menu-tree editor through its Ajax endpoints and the rendered admin and page HTML.
 * Each test signs in and builds its own folder, pages, modules and elements. It then checks one
 * area: the tree node ids and edit forms, the move of modules when a page's template changes, and
 * the saving of modules and elements. The last two areas are deletion being refused while a node
 * still has children, and moving nodes, modules and elements together with their order.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Редактор дерева меню (создание, формы, сохранение, удаление с отказами, перемещение)
    /// </summary>
    public class AdminMenuTests
    {
        /// <summary>
        /// Searches the whole flat list from GetMenuList for the entry with the given Id. First
        /// throws if the node is not there, which fails the test.
        /// </summary>
        static JsonElement Item(Site site, int id) =>
            site.Json("/Ajax/GetMenuList").EnumerateArray().First(x => x.GetProperty("Id").GetInt32() == id);

        [Fact]
        public void CreatedNodesAppearInTreeAndEditForms()
        {
            using var site = new Site();
            site.SignIn();
            string folderTitle = Site.Unique("Папка");
            // CreateMenuItem returns the new node id as a JSON string, hence the int.Parse of
            // GetString.
            int folder = int.Parse(site.Json("/Ajax/CreateMenuItem?nodeName=" + Uri.EscapeDataString(folderTitle)).GetString());
            Assert.True(Item(site, folder).GetProperty("IsFolder").GetBoolean());
            int page = site.CreatePage(Site.Unique("Страница"));
            int module = site.CreateModule("Модуль", page, 1);
            int element = site.CreateElement("Элемент", module, 6, "80", "srv", "db");

            string tree = site.GetText("/Admin/Menu");
            // Each kind of tree node has its own id form: a folder is id{n}, a page container is
            // id{page}_{container}, a module is id_mod{n} and an element is id_elem{n}. The move
            // requests below rely on these same ids.
            Assert.Contains($"<li id='id{folder}' class='typeFolder'>", tree);
            Assert.Contains($"<li id='id{page}_1' class='typeContainer'>", tree);
            Assert.Contains($"<li id='id_mod{module}' class='typeModule'>", tree);
            Assert.Contains($"<li id='id_elem{element}' class='typeElement'>", tree);

            Assert.Contains($"value='{folderTitle}'", site.Json($"/Ajax/GetMenuByID?menuId={folder}").GetString());
            // Container forms are looked up by page id and container number. Container 2 carries
            // the default name "Контейнер№2".
            Assert.Contains("value='Контейнер№2'", site.Json($"/Ajax/GetContainerByID?menuID={page}&containerID=2").GetString());
            Assert.Contains("value='Модуль'", site.Json($"/Ajax/GetModuleByID?moduleId={module}").GetString());
            string form = site.Json($"/Ajax/GetElementByID?elementId={element}").GetString();
            Assert.Contains("<option selected value='6'>AccState</option>", form);
            Assert.Contains("value='srv'", form);
            Assert.Contains(">80</TEXTAREA>", form);
            Assert.Equal(module, site.Json($"/Ajax/GetModuleIdByElemId?elemID={element}").GetInt32());

            // название с кавычками и амперсандом показывается целиком и в дереве, и в форме
            string named = Site.Unique("Бюджет 'Развитие' & \"План\"");
            site.Json($"/Ajax/SaveMenuItem?id={folder}&name={Uri.EscapeDataString(named)}&isFolder=true&ico={Uri.EscapeDataString("d'1.png")}&templID=1");
            Assert.Contains($">{WebUtility.HtmlEncode(named)}</a>", site.GetText("/Admin/Menu"));
            string menuForm = site.Json($"/Ajax/GetMenuByID?menuId={folder}").GetString();
            Assert.Contains($"value='{WebUtility.HtmlEncode(named)}'", menuForm);
            // The apostrophe in the icon name must appear as &#39; inside the single-quoted value
            // attribute, or the attribute would end early.
            Assert.Contains("value='d&#39;1.png'", menuForm);
        }

        [Fact]
        public void TemplateChangeMovesModulesIntoNewContainers()
        {
            using var site = new Site();
            site.SignIn();
            string title = Site.Unique("Страница");
            int page = site.CreatePage(title);
            int first = site.CreateModule("Первый", page, 1);
            int second = site.CreateModule("Второй", page, 2);

            // Switching the page from template 1 to template 2 returns op "Node" and the title
            // from before the save. It also returns isFolderTypeEq false.
            var answer = site.Json($"/Ajax/SaveMenuItem?id={page}&name={Uri.EscapeDataString(title + "!")}&isFolder=false&ico=i.png&templID=2");
            Assert.Equal("Node", answer.GetProperty("op").GetString());
            Assert.Equal(title, answer.GetProperty("old_title").GetString());
            Assert.False(answer.GetProperty("isFolderTypeEq").GetBoolean());

            string html = site.GetText($"/Page/Menu/{page}");
            Assert.Contains(title + "!", html);
            // After the change, container1 no longer exists. Both modules, taken from containers 1
            // and 2, render after container3, so they were moved into the new template's
            // containers.
            Assert.DoesNotContain("id=\"container1\"", html);
            Assert.True(html.IndexOf($"id=\"module{first}\"") > html.IndexOf("id=\"container3\""));
            Assert.True(html.IndexOf($"id=\"module{second}\"") > html.IndexOf("id=\"container3\""));
        }

        [Fact]
        public void ModuleAndElementAreSaved()
        {
            using var site = new Site();
            site.SignIn();
            int page = site.CreatePage(Site.Unique("Страница"));
            int module = site.CreateModule("Старый модуль", page, 1);
            // SaveModule answers with the module's previous name, not the new one.
            Assert.Equal("Старый модуль", site.Json($"/Ajax/SaveModule?id={module}&name={Uri.EscapeDataString("Новый 'главный'")}&height=150").GetString());
            string moduleForm = site.Json($"/Ajax/GetModuleByID?moduleId={module}").GetString();
            Assert.Contains("value='150'", moduleForm);
            Assert.Contains("value='Новый &#39;главный&#39;'", moduleForm);
            Assert.Contains(">Новый &#39;главный&#39;</a>", site.GetText("/Admin/Menu"));
            int element = site.CreateElement("Старый элемент", module, 0, "");
            var saved = site.Post("/Ajax/SaveElement", ("id", element.ToString()), ("name", "Новый элемент"), ("type", "3"), ("height", "10"),
                ("width", "20"), ("serv", ""), ("db", ""), ("value", "http://example.test/'q'"));
            // SaveElement also answers with the previous name, as a JSON string, so the raw body
            // includes the quotes.
            Assert.Equal("\"Старый элемент\"", saved.Content.ReadAsStringAsync().Result);
            Assert.Contains("<a href=\"http://example.test/&#39;q&#39;\" target=\"_blank\">Новый элемент</a>", site.GetText($"/Page/Menu/{page}"));
            Assert.Contains(">http://example.test/&#39;q&#39;</TEXTAREA>", site.Json($"/Ajax/GetElementByID?elementId={element}").GetString());
            // без названия и значения элемент сохраняется пустым
            site.Post("/Ajax/SaveElement", ("id", element.ToString()), ("type", "0"), ("height", "0"), ("width", "0")).EnsureSuccessStatusCode();
            Assert.Contains("></TEXTAREA>", site.Json($"/Ajax/GetElementByID?elementId={element}").GetString());
        }

        [Fact]
        public void DeletionIsRefusedWhileNodeHasChildren()
        {
            using var site = new Site();
            site.SignIn();
            int folder = int.Parse(site.Json("/Ajax/CreateMenuItem?nodeName=" + Uri.EscapeDataString(Site.Unique("Папка"))).GetString());
            int page = site.CreatePage(Site.Unique("Страница"));
            // The root is addressed as id0, and shiftedNodeID -1 gives no sibling to place the
            // node before.
            site.Json($"/Ajax/ModifyMenuAfterMoveNode?menuID=id{page}&oldParent=id0&newParent=id{folder}&position=0&shiftedNodeID=-1&cssClass=typeNode");
            int module = site.CreateModule("Модуль", page, 1);
            int element = site.CreateElement("Элемент", module, 0, "");

            // The results tell the cases apart. A folder that still holds a page gives -1, a page
            // that still holds a module gives -2, and a module that still holds an element gives
            // false. Once emptied from the bottom up, each delete succeeds with true or 0.
            Assert.Equal(-1, site.Json($"/Ajax/DeleteMenuItem?nodeId={folder}").GetInt32());
            Assert.Equal(-2, site.Json($"/Ajax/DeleteMenuItem?nodeId={page}").GetInt32());
            Assert.False(site.Json($"/Ajax/DeleteModule?nodeId={module}").GetBoolean());
            Assert.True(site.Json($"/Ajax/DeleteElement?nodeId={element}").GetBoolean());
            Assert.True(site.Json($"/Ajax/DeleteModule?nodeId={module}").GetBoolean());
            Assert.Equal(0, site.Json($"/Ajax/DeleteMenuItem?nodeId={page}").GetInt32());
            Assert.Equal(0, site.Json($"/Ajax/DeleteMenuItem?nodeId={folder}").GetInt32());
            Assert.DoesNotContain(site.Json("/Ajax/GetMenuList").EnumerateArray(), x => x.GetProperty("Id").GetInt32() == folder);
        }

        [Fact]
        public void NodesModulesAndElementsAreMoved()
        {
            using var site = new Site();
            site.SignIn();
            int folder = int.Parse(site.Json("/Ajax/CreateMenuItem?nodeName=" + Uri.EscapeDataString(Site.Unique("Папка"))).GetString());
            int page = site.CreatePage(Site.Unique("Страница"));
            int other = site.CreatePage(Site.Unique("Другая"));
            Assert.True(site.Json($"/Ajax/ModifyMenuAfterMoveNode?menuID=id{other}&oldParent=id0&newParent=id{folder}&position=0&shiftedNodeID=-1&cssClass=typeNode").GetBoolean());
            // Passing the other page as shiftedNodeID places this page in front of it under the
            // folder, which the order in the tree checks below.
            site.Json($"/Ajax/ModifyMenuAfterMoveNode?menuID=id{page}&oldParent=id0&newParent=id{folder}&position=0&shiftedNodeID=id{other}&cssClass=typeNode");
            Assert.Equal(folder, Item(site, page).GetProperty("Parent").GetInt32());
            string tree = site.GetText("/Admin/Menu");
            Assert.True(tree.IndexOf($"id='id{page}'") < tree.IndexOf($"id='id{other}'"));

            int a = site.CreateModule("А", page, 1), b = site.CreateModule("Б", other, 2);
            // Module b is moved from container 2 of the other page into container 1 of this page,
            // in front of module a. Its old and new parents are named by the container ids
            // id{page}_{container}.
            site.Json($"/Ajax/ModifyMenuAfterMoveNode?menuID=id_mod{b}&oldParent=id{other}_2&newParent=id{page}_1&position=0&shiftedNodeID=id_mod{a}&cssClass=typeModule");
            string html = site.GetText($"/Page/Menu/{page}");
            Assert.True(html.IndexOf($"id=\"module{b}\"") < html.IndexOf($"id=\"module{a}\""));

            int element = site.CreateElement("Элемент", a, 0, "<i>перенесен</i>");
            site.CreateElement("Первый", b, 0, "<i>первый</i>");
            // With shiftedNodeID -1, the moved element is expected to render after the element
            // already in module b, even though position is 0.
            site.Json($"/Ajax/ModifyMenuAfterMoveNode?menuID=id_elem{element}&oldParent=id_mod{a}&newParent=id_mod{b}&position=0&shiftedNodeID=-1&cssClass=typeElement");
            Assert.Equal(b, site.Json($"/Ajax/GetModuleIdByElemId?elemID={element}").GetInt32());
            html = site.GetText($"/Page/Menu/{page}");
            Assert.True(html.IndexOf("<i>первый</i>") < html.IndexOf("<i>перенесен</i>"));
        }
    }
}

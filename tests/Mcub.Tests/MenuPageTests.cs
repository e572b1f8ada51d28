/*
 * Builds menu pages from scratch and checks their rendering: modules placed into containers with
 * their elements, a module shown alone, a page whose file element redirects to the published file,
 * and the error view for a missing module. Part cuts a fragment out of one page so the same
 * fragment can be sought in another.
 */
using System.Net;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Страница меню; отдельный модуль; страница ошибки
    /// </summary>
    public class MenuPageTests
    {
        [Fact]
        public void MenuPageShowsContainersModulesButtonsAndElements()
        {
            using var site = new Site();
            site.SignIn();
            int page = site.CreatePage(Site.Unique("Страница"));
            string title = Site.Unique("Модуль");
            // The module goes into container 2 of the page's template.
            int module = site.CreateModule(title, page, 2);
            site.CreateElement("Текст", module, 0, "<b>html-элемент</b>");
            site.CreateElement("Ссылка", module, 3, "http://example.test/doc");
            // The report element renders as an iframe whose source is the Report action for its
            // id.
            int report = site.CreateElement("Отчет", module, 1, "REP1");

            string html = site.GetText($"/Page/Menu/{page}");
            Assert.Contains("id=\"container1\"", html);
            int inContainer = html.IndexOf($"id=\"module{module}\"");
            // The module's id appears after the container 2 marker, so it sits inside that
            // container.
            Assert.True(inContainer > html.IndexOf("id=\"container2\""));
            Assert.Contains(title, html);
            Assert.Contains($"href=\"javascript:AddToMain({module})\"", html);
            Assert.Contains("<b>html-элемент</b>", html);
            // The link element becomes an anchor opening a new window, with the element name as
            // its text.
            Assert.Contains("<a href=\"http://example.test/doc\" target=\"_blank\">Ссылка</a>", html);
            Assert.Contains($"src=\"/ModuleElement/Report/{report}\"", html);

            string single = site.GetText($"/Page/Module?id={page}&moduleId={module}");
            Assert.Contains(title, single);
            Assert.Contains("<b>html-элемент</b>", single);
            // A single module is shown without the page's container layout.
            Assert.DoesNotContain("id=\"container1\"", single);
            // кнопки модуля ([toHome], [report_settings]) читают контейнеры главной страницы и период - те же, что на странице меню
            string Part(string page, string start, string end) { int i = page.IndexOf(start); return i < 0 ? "" : page.Substring(i, page.IndexOf(end, i) + end.Length - i); }
            string containers = Part(html, "<select id=\"mainContainer\">", "</select>");
            Assert.Contains("<option value=", containers);
            Assert.Contains(containers, single);
            string period = Part(html, "<span id=\"period\"", "</span>");
            Assert.Contains("data-current=", period);
            Assert.Contains(period, single);
        }

        [Fact]
        public void LocalFileElementIsPublishedAndOpened()
        {
            using var site = new Site();
            site.SignIn();
            // A unique name in the temp folder, spaces replaced, keeps runs from reusing the same
            // file.
            string file = Path.Combine(Path.GetTempPath(), Site.Unique("mcub").Replace(' ', '_') + ".txt");
            File.WriteAllText(file, "содержимое файла");
            int page = site.CreatePage(Site.Unique("Файл"));
            site.CreateElement("Файл", site.CreateModule("Модуль", page, 1), 2, file);

            // A page whose element points at a local file redirects to a copy published under
            // TEMP/ReportFromMap with the same file name.
            var response = site.Get($"/Page/Menu/{page}");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/TEMP/ReportFromMap/" + Path.GetFileName(file), Site.Location(response));
            Assert.Equal("содержимое файла", site.GetText(Site.Location(response)));
        }

        [Fact]
        public void ErrorInActionShowsErrorView()
        {
            using var site = new Site();
            site.SignIn();
            // A module id that does not exist is rendered by the error view with 500 and its
            // message.
            var response = site.Get("/Page/Module?id=1&moduleId=999999");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            string html = response.Content.ReadAsStringAsync().Result;
            Assert.Contains("Произошла ошибка при обработке запроса", html);
            Assert.Contains("Модуль не найден", html);
            Assert.Contains("Произошла ошибка при обработке запроса", site.GetText("/Error/Index"));
        }
    }
}

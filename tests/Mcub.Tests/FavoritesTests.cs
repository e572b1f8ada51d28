/*
 * Covers the signed-in user's favorites and copying modules onto the main page, plus the saved
 * parameters that choose the main menu, panel type and twitter option. Favorite actions answer
 * with the current favorites list, which Has searches by Id. The parameters test resets them in
 * finally because they outlive the session.
 */
using System.Text.Json;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Избранное и главная страница; параметры
    /// </summary>
    public class FavoritesTests
    {
        /// <summary>
        /// True when any entry of the JSON array has the given Id.
        /// </summary>
        static bool Has(JsonElement list, int id) => list.EnumerateArray().Any(x => x.GetProperty("Id").GetInt32() == id);

        [Fact]
        public void FavoritesAreAddedListedAndRemoved()
        {
            using var site = new Site();
            site.SignIn();
            string title = Site.Unique("Избранная");
            int page = site.CreatePage(title);
            // AddFavorite answers with the updated list, which must already contain the page.
            Assert.True(Has(site.Json($"/Ajax/AddFavorite?id={page}"), page));
            Assert.True(Has(site.Json("/Ajax/GetFavorites"), page));
            // Each favorite on the main page carries a removal link for its page id.
            Assert.Contains($"href=\"javascript:DelFavorite({page})\"", site.GetText("/"));
            Assert.True(site.Json($"/Ajax/PutToMain?id={page}").GetBoolean());
            // DelFavorite also answers with the list, now without the page.
            Assert.False(Has(site.Json($"/Ajax/DelFavorite?id={page}"), page));

            using var other = new Site();
            other.SignIn("admin", "admin");
            // Favorites belong to the user: a page added again for the first user stays absent
            // from the admin's list.
            site.Json($"/Ajax/AddFavorite?id={page}");
            Assert.False(Has(other.Json("/Ajax/GetFavorites"), page));
        }

        [Fact]
        public void ModuleIsCopiedToMainPageAndRemoved()
        {
            using var site = new Site();
            site.SignIn();
            int page = site.CreatePage(Site.Unique("Страница"));
            string title = Site.Unique("На главную");
            int module = site.CreateModule(title, page, 1);
            site.CreateElement("Текст", module, 0, "<u>копия</u>");

            // The module is copied into container 2 of the main page while the original stays on
            // its own page.
            var added = site.Json($"/Ajax/AddModuleToMain?moduleId={module}&containerId=2");
            Assert.True(added.GetProperty("Success").GetBoolean());
            string main = site.GetText("/");
            int at = main.IndexOf(title);
            Assert.True(at > main.IndexOf("id=\"container2\""));
            Assert.Contains("<u>копия</u>", main);
            // The copy gets a new id: the last module id opened before the title on the main page
            // is the one wrapping it.
            int copy = int.Parse(System.Text.RegularExpressions.Regex.Matches(main.Substring(0, at), "id=\"module(\\d+)\"").Last().Groups[1].Value);
            Assert.Contains($"javascript:DeleteFromMain(this,{copy})", main);

            // Removing by the original module id fails, since only the copy is on the main page.
            Assert.False(site.Json($"/Ajax/DeleteModuleFromMain?moduleId={module}").GetProperty("Success").GetBoolean());
            var removed = site.Json($"/Ajax/DeleteModuleFromMain?moduleId={copy}");
            Assert.Equal("Успешно удалено", removed.GetProperty("Message").GetString());
            Assert.DoesNotContain(title, site.GetText("/"));
            // After the copy is removed, the original module still shows on its page.
            Assert.Contains(title, site.GetText($"/Page/Menu/{page}"));
        }

        [Fact]
        public void ParametersChangeMainMenu()
        {
            using var site = new Site();
            site.SignIn();
            string title = Site.Unique("Новая главная");
            int page = site.CreatePage(title);
            try
            {
                // mainMenu chooses which page /Page/Index shows as the main one.
                Assert.True(site.Json($"/Ajax/SaveParams?cpType=1&mainMenu={page}&twitter=1").GetBoolean());
                Assert.Contains($"<h2 id=\"menuTitle\">{title}</h2>", site.GetText("/Page/Index"));
                string form = site.GetText("/Admin/Parameters");
                Assert.Contains($"<option value=\"{page}\" selected>", form);
                Assert.Contains("<option value=\"1\" selected>", form);
                Assert.Contains("id=\"twitter\" checked", form);
                site.Json($"/Ajax/SaveParams?cpType=0&mainMenu={page}&twitter=0");
                Assert.DoesNotContain("id=\"twitter\" checked", site.GetText("/Admin/Parameters"));
            }
            finally
            {
                site.Json("/Ajax/SaveParams?cpType=0&mainMenu=1&twitter=0");
            }
        }
    }
}

/*
 * Gives each test one HTTP client for the running site with its own cookie jar, so every Site
 * instance is a separate session, plus helpers that build pages, modules and elements through the
 * site's admin actions. All calls block on .Result. The assembly attribute runs tests one at a
 * time because they change state the server keeps, such as the current date and parameters.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Mcub.Tests
{
    /// <summary>
    /// Клиент запущенного сайта: свои cookie, без автоматических переходов по 302
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// MCUB_URL overrides the default site address.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("MCUB_URL") ?? "http://127.0.0.1:8080";

        /// <summary>
        /// The handler stores session and login cookies here, so tests can read them after sign-in.
        /// </summary>
        public CookieContainer Cookies { get; } = new CookieContainer();
        private readonly HttpClient http;

        public Site()
        {
            // Redirects are not followed, so tests see 302 responses and their Location.
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
            {
                // Relative paths in every call resolve against this base.
                BaseAddress = new Uri(Url),
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        public HttpResponseMessage Get(string path) => http.GetAsync(path).Result;

        public string GetText(string path) => Get(path).Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Form pairs are URL-encoded in the order given.
        /// </summary>
        public HttpResponseMessage Post(string path, params (string, string)[] form) =>
            http.PostAsync(path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result;

        /// <summary>Вход под пользователем заглушки базы (stubs/SqlServer/bks.sql)</summary>
        public HttpResponseMessage SignIn(string user = "budget", string password = "budget") =>
            Post("/Login", ("user", user), ("password", password), ("ScrWidth", "1024"), ("ScrHeight", "768"));

        /// <summary>Ответ JSON действия сайта</summary>
        public JsonElement Json(string path) => JsonDocument.Parse(GetText(path)).RootElement;

        /// <summary>
        /// Escapes titles for use in query strings.
        /// </summary>
        static string Q(string value) => Uri.EscapeDataString(value);

        /// <summary>Страница меню (не папка) с шаблоном template, созданная через действия администратора</summary>
        public int CreatePage(string title, int template = 1)
        {
            // The new id comes back as a JSON string; SaveMenuItem then turns the item into a page
            // with the given template.
            int id = int.Parse(Json("/Ajax/CreateMenuItem?nodeName=" + Q(title)).GetString());
            Json($"/Ajax/SaveMenuItem?id={id}&name={Q(title)}&isFolder=false&ico=&templID={template}");
            return id;
        }

        public int CreateModule(string title, int menuId, int containerId) =>
            int.Parse(Json($"/Ajax/CreateModule?moduleName={Q(title)}&contID={containerId}&menuID={menuId}").GetString());

        public int CreateElement(string title, int moduleId, int type, string value, string server = "", string db = "")
        {
            int id = int.Parse(Json($"/Ajax/CreateElement?elemName={Q(title)}&moduleID={moduleId}").GetString());
            // Creating only reserves the element; type, size, source and value are set by
            // SaveElement, and a failed save throws.
            Post("/Ajax/SaveElement", ("id", id.ToString()), ("name", title), ("type", type.ToString()), ("height", "0"), ("width", "0"),
                ("serv", server), ("db", db), ("value", value)).EnsureSuccessStatusCode();
            return id;
        }

        /// <summary>Элемент модуля на новой странице</summary>
        public int CreateElementOnPage(int type, string value, string pageTitle = "Страница")
        {
            // Each call makes a fresh page with one module in container 1, so elements never share
            // a module.
            int page = CreatePage(Unique(pageTitle));
            return CreateElement(Unique("Элемент"), CreateModule("Модуль", page, 1), type, value);
        }

        /// <summary>Адрес src первого iframe страницы</summary>
        public static string FrameSource(string html) =>
            System.Text.RegularExpressions.Regex.Match(html, "<i?frame[^>]* src=[\"']([^\"']*)[\"']").Groups[1].Value;

        /// <summary>Строка документа link в таблице списка документов</summary>
        public static string DocRow(string html, string link)
        {
            // Slices from the row's opening tag up to, not including, its closing tag; null when
            // the row is absent.
            int at = html.IndexOf($"<tr id=\"doc{link}\">");
            return at < 0 ? null : html.Substring(at, html.IndexOf("</tr>", at) - at);
        }

        /// <summary>
        /// Keeps the period fixed to the whole year and moves only the current date.
        /// </summary>
        public void SetDate(string current) => GetText($"/Ajax/SetPeriodAndDate?begin=01.01.2026&end=31.12.2026&current={current}");

        /// <summary>
        /// Six hex characters of a new GUID keep titles distinct across runs against the same
        /// server.
        /// </summary>
        public static string Unique(string title) => title + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// OriginalString keeps the header as sent, so relative targets compare exactly.
        /// </summary>
        public static string Location(HttpResponseMessage response) => response.Headers.Location?.OriginalString;

        /// <summary>
        /// Disposing the client also releases its handler.
        /// </summary>
        public void Dispose() => http.Dispose();
    }
}

using System.Net;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Mcub.Tests
{
    /// <summary>
    /// Клиент запущенного сайта: свои cookie, без автоматических переходов по 302
    /// </summary>
    public class Site : IDisposable
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("MCUB_URL") ?? "http://127.0.0.1:8080";

        public CookieContainer Cookies { get; } = new CookieContainer();
        private readonly HttpClient http;

        public Site()
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(Url),
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        public HttpResponseMessage Get(string path) => http.GetAsync(path).Result;

        public string GetText(string path) => Get(path).Content.ReadAsStringAsync().Result;

        public HttpResponseMessage Post(string path, params (string, string)[] form) =>
            http.PostAsync(path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result;

        /// <summary>Вход под пользователем заглушки базы (stubs/SqlServer/bks.sql)</summary>
        public HttpResponseMessage SignIn(string user = "budget", string password = "budget") =>
            Post("/Login", ("user", user), ("password", password), ("ScrWidth", "1024"), ("ScrHeight", "768"));

        public static string Location(HttpResponseMessage response) => response.Headers.Location?.OriginalString;

        public void Dispose() => http.Dispose();
    }
}

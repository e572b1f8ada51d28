/*
 * Drives the login form directly: the empty form, the session reset message, the redirect of an
 * anonymous request, a good sign-in and two rejected ones. The client does not follow redirects,
 * so each test reads the 302 status and Location itself.
 */
using System.Net;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Вход, ошибки входа, сброс сессии
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void SignInPageShowsForm()
        {
            using var site = new Site();
            var response = site.Get("/Login");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            string html = response.Content.ReadAsStringAsync().Result;
            // User, password and screen width fields are posted by SignIn together with the
            // height.
            Assert.Contains("name=\"user\"", html);
            Assert.Contains("name=\"password\"", html);
            Assert.Contains("name=\"ScrWidth\"", html);
            Assert.DoesNotContain("Произошел сброс сессии", html);
        }

        [Fact]
        public void BadSessionShowsResetMessage()
        {
            using var site = new Site();
            // The err=badsess query adds the reset message to the form.
            Assert.Contains("Произошел сброс сессии. Необходимо подключиться заново", site.GetText("/Login?err=badsess"));
        }

        [Fact]
        public void PageWithoutSessionRedirectsToLogin()
        {
            using var site = new Site();
            // Without a session cookie a page redirects to the form with err=badsess.
            var response = site.Get("/Page/Index");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/Login?err=badsess", Site.Location(response));
        }
    
        [Fact]
        public void GoodLoginLandsOnMainPageAndIsRemembered()
        {
            using var site = new Site();
            var response = site.SignIn();
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/", Site.Location(response));
            // The cookie keeps the login name, and the form later offers it as the default user
            // value.
            Assert.Equal("budget", site.Cookies.GetCookies(new Uri(Site.Url))["mcub_loginname"]?.Value);
            Assert.Contains("<h2 id=\"menuTitle\">Главная</h2>", site.GetText("/"));
            Assert.Contains("value=\"budget\"", site.GetText("/Login"));
        }

        [Theory]
        [InlineData("", "budget", "Имя пользователя не должно быть пустым")]
        [InlineData("budget", "wrong", "Имя пользователя или пароль введены неверно.")]
        public void BadLoginShowsMessageOnForm(string user, string password, string message)
        {
            using var site = new Site();
            var response = site.SignIn(user, password);
            // Failed sign-ins do not redirect: the form comes back with 200 and the reason.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(message, response.Content.ReadAsStringAsync().Result);
        }
    }
}

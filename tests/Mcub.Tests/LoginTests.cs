using System.Net;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// J1: вход, ошибки входа, сброс сессии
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
            Assert.Contains("name=\"user\"", html);
            Assert.Contains("name=\"password\"", html);
            Assert.Contains("name=\"ScrWidth\"", html);
            Assert.DoesNotContain("Произошел сброс сессии", html);
        }

        [Fact]
        public void BadSessionShowsResetMessage()
        {
            using var site = new Site();
            Assert.Contains("Произошел сброс сессии. Необходимо подключиться заново", site.GetText("/Login?err=badsess"));
        }

        [Fact]
        public void PageWithoutSessionRedirectsToLogin()
        {
            using var site = new Site();
            var response = site.Get("/Page/Index");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Equal("/Login?err=badsess", Site.Location(response));
        }
    }
}

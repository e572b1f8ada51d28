/*
 * Drives the account-statement module over HTTP. After sign-in and a working date, an element of
 * type 6 with variant "80" is created on a page. The test then checks the element page and its
 * dictionary frame, and pages and searches the account dictionary through AccStateDictData. It
 * also checks the statement table and its totals for two dates. A second test shows that a
 * non-numeric variant makes the statement request fail.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Выписка по счету: словарь счетов, таблица выписки с итогами
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// The form fields give the search column (qtype), the search text (query), the number of
        /// rows per page (rp) and the 1-based page number. The JSON reply is parsed and only its
        /// root element is returned.
        /// </summary>
        static JsonElement Dict(Site site, int element, string qtype, string query, int rp, int page) =>
            JsonDocument.Parse(site.Post("/Dictionary/AccStateDictData", ("id", element.ToString()), ("qtype", qtype), ("query", query),
                ("rp", rp.ToString()), ("page", page.ToString())).Content.ReadAsStringAsync().Result).RootElement;

        static string Statement(Site site, int element, string date) =>
            site.Json($"/Ajax/GetAccStateHtml?id={element}&sdate={date}&account=3&corr=2").GetProperty("Data").GetString().Replace('\u00A0', ' ');

        [Fact]
        public void AccountStatementShowsDictionaryAndTotals()
        {
            using var site = new Site();
            site.SignIn();
            site.SetDate("01.12.2026");
            int element = site.CreateElementOnPage(6, "80");
            string page = site.GetText($"/ModuleElement/AccState/{element}");
            Assert.Contains("id=\"sdate\" value=\"01.12.2026\"", page);
            Assert.Equal($"/Dictionary/AccStateDict?id={element}", Site.FrameSource(page));
            Assert.Contains("AccStateDictData", site.GetText(Site.FrameSource(page)));

            // With one row per page, page 2 holds the second of the accounts. The total comes back
            // as the string "2", not as a number.
            var second = Dict(site, element, "CACCOUNT", "", 1, 2);
            Assert.Equal("2", second.GetProperty("total").GetString());
            Assert.Equal("3,3", second.GetProperty("rows")[0].GetProperty("id").GetString());
            var found = Dict(site, element, "CORR_SNAME", "СОШ", 10, 1);
            Assert.Equal("1", found.GetProperty("total").GetString());
            Assert.Equal(new[] { "03231643000000001000", "МБОУ СОШ №1" }, found.GetProperty("rows")[0].GetProperty("cell").EnumerateArray().Take(2).Select(x => x.GetString()));

            string table = Statement(site, element, "01.12.2026");
            Assert.Contains("<th>Дата</th><th>Документ</th><th>Поступило</th><th>Выбыло</th>", table);
            Assert.Contains("<td>10.11.2026</td><td>ПП-7</td><td style=\"text-align:right\">0,00</td><td style=\"text-align:right\">12 500,50</td>", table);
            Assert.DoesNotContain("ПП-12", table);
            // Quotes inside a document name must come out HTML-encoded in the table cell.
            Assert.Contains("<td>ПП-9 &quot;аванс&quot;</td>", table);
            Assert.Contains("<tr class=\"row_sum\"><td>&nbsp;</td><td>&nbsp;</td><td style=\"text-align:right\">50 000,00</td><td style=\"text-align:right\">19 800,50</td></tr>", table);
            // The same account and correspondent with a later date give a larger receipts total
            // (70 000,00 instead of 50 000,00). This shows that sdate limits which operations are
            // summed.
            Assert.Contains("<td style=\"text-align:right\">70 000,00</td>", Statement(site, element, "31.12.2026"));
        }

        [Fact]
        public void ElementWithoutNumericVariantIsRefused()
        {
            using var site = new Site();
            site.SignIn();
            int element = site.CreateElementOnPage(6, "остатки");
            var response = site.Get($"/Ajax/GetAccStateHtml?id={element}&sdate=01.12.2026&account=3&corr=2");
            // The variant "остатки" is not a number, so the server answers with status 500 and an
            // error text in the body.
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Некорректный вариант для модуля", response.Content.ReadAsStringAsync().Result);
        }
    }
}

/*
 * Checks the control panel views of the running site: the weekly indicator table, the itemization
 * behind one indicator, diagrams of an indicator over a period, and the diagram fed by a stored
 * procedure. Each test signs in and fixes the current date with SetDate, so date columns and sums
 * are predictable, then creates the elements it reads. Markup is normalized by Text before
 * matching, and the test that switches the panel parameter restores it in a finally block.
 */
using System.Net;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Контрольная панель: показатели за последнюю неделю, расшифровка, диаграмма за период; диаграмма хранилища данных
    /// </summary>
    public class ControlPanelTests
    {
        /// <summary>
        /// Turns the non-breaking space entity into a plain space and collapses whitespace runs, so
        /// amounts such as "31 500,00" and neighbouring cells match whatever line breaks the markup
        /// has.
        /// </summary>
        static string Text(string html) => System.Text.RegularExpressions.Regex.Replace(html.Replace("&#160;", " "), @"\s+", " ");

        [Fact]
        public void IndicatorsOfLastWeekForPanelType()
        {
            using var site = new Site();
            site.SignIn();
            site.SetDate("01.12.2026");
            int element = site.CreateElementOnPage(8, "");
            int module = site.Json($"/Ajax/GetModuleIdByElemId?elemID={element}").GetInt32();
            Assert.Contains("href=\"javascript:showPeriodForm()\"", site.GetText($"/Page/Module?id=1&moduleId={module}"));
            string panel = Text(site.GetText($"/ModuleElement/ControlPanelData/{element}"));
            // Header columns run back day by day from the current date, eight in all, ending seven
            // days earlier.
            Assert.Contains("<th>01.12.2026</th><th>30.11.2026</th>", panel);
            Assert.Contains("<th>24.11.2026</th></tr>", panel);
            Assert.Contains("Доходы <a href=\"/Page/SumItemization/INCOME\"", panel);
            Assert.Contains("31 500,00", panel);
            Assert.Contains("562 800,00", panel); // остаток единого счета бюджета (MainAcc)
            // The standalone indicators block renders the same markup as the element, so the
            // normalized strings are equal.
            Assert.Equal(panel, Text(site.GetText("/Page/BlockIndicatorsControl")));

            site.SetDate("15.11.2026");
            // The panel is built for the date at request time, so its first column follows the new
            // date.
            Assert.Contains("<th>15.11.2026</th><th>14.11.2026</th>", Text(site.GetText($"/ModuleElement/ControlPanelData/{element}")));
            try
            {
                // With cpType=1 the panel shows receipts, with their own itemization link, instead
                // of income.
                site.Json("/Ajax/SaveParams?cpType=1&mainMenu=1&twitter=0");
                panel = Text(site.GetText("/Page/BlockIndicatorsControl"));
                Assert.Contains("Поступления <a href=\"/Page/SumItemization/RECEIPT\"", panel);
                Assert.DoesNotContain("Доходы", panel);
                string itemization = Text(site.GetText("/Page/SumItemization/RECEIPT"));
                Assert.Contains("<th>Дата</th><th>Сумма</th><th>Отправитель</th><th>Получатель</th>", itemization);
            }
            finally
            {
                // The parameters outlive this client, so they are put back even when an assertion
                // fails.
                site.Json("/Ajax/SaveParams?cpType=0&mainMenu=1&twitter=0");
            }
        }

        [Fact]
        public void ItemizationListsDocumentsBehindIndicator()
        {
            using var site = new Site();
            site.SignIn();
            site.SetDate("01.12.2026");
            string html = Text(site.GetText("/Page/SumItemization/INCOME"));
            Assert.Contains("Расшифровка: Поступления доходов", html);
            Assert.Contains("<th>Дата</th><th>Сумма</th><th>Отправитель</th><th>Код дохода</th>", html);
            Assert.Contains("<tr><td>01.12.2026</td><td>31 000,00</td><td>УФК по области</td><td>18210102010011000110</td></tr>", html);
            Assert.DoesNotContain("999,00", html); // неисполненный документ
            // The total of the listed documents must equal the indicator value shown on the panel.
            Assert.Contains("Итого по документам: <b id=\"sumTotal\">31 500,00</b>; значение показателя: <b id=\"sumInDoc\">31 500,00</b>", html);
        }

        [Fact]
        public void DiagramsShowIndicatorOverPeriod()
        {
            using var site = new Site();
            site.SignIn();
            site.SetDate("01.12.2026");
            string week = Text(site.GetText("/Page/DiagramCP/EXPENSE"));
            Assert.Contains("<h3>Кассовые выплаты</h3>", week);
            // Counting rows that open with a full date cell gives eight, the same span as the
            // panel header.
            Assert.Equal(8, System.Text.RegularExpressions.Regex.Matches(week, @"<tr><td>\d\d\.\d\d\.\d{4}</td>").Count);
            Assert.Contains("<tr><td>30.11.2026</td>", week);

            // With Period=1 there are 31 categories, here starting on the first of the previous
            // month, so index 29 is the day before the current date.
            var month = site.Json("/Ajax/DiagramData?Code=EXPENSE&Period=1");
            Assert.Equal(31, month.GetProperty("cats").GetArrayLength());
            Assert.Equal("01.11.2026", month.GetProperty("cats")[0].GetString());
            Assert.Equal(3500m, month.GetProperty("data")[29].GetDecimal());

            // The value is a semicolon-separated list of key:value settings: the indicator code
            // picks the data and the color becomes the bar background.
            int element = site.CreateElementOnPage(7, "indicator:EXPENSE;color:#cc0000");
            string diagram = Text(site.GetText($"/ModuleElement/ControlPanelDiagram/{element}"));
            Assert.Contains("<h4>Кассовые выплаты</h4>", diagram);
            Assert.Contains("background:#cc0000", diagram);
            // Element diagram rows show day and month without the year.
            Assert.Contains("<tr><td>30.11</td>", diagram);
        }

        [Fact]
        public void DwhDiagramDrawsProcedureData()
        {
            using var site = new Site();
            site.SignIn();
            site.SetDate("01.12.2026");
            int element = site.CreateElementOnPage(9, "sp:dwh_budget_chart;color:#33aa33;xAxis-labels-y:20");
            string html = Text(site.GetText($"/ModuleElement/DWHDiagram/{element}"));
            Assert.Contains("<h4>Исполнение бюджета на 01.12.2026</h4>", html);
            Assert.Contains("<p class=\"axes\">Раздел / Исполнено, руб.</p>", html);
            // The container id is built from the element id, so several diagrams on one page stay
            // distinct.
            Assert.Contains($"id=\"me_{element}\"", html);
            Assert.Contains("background:#33aa33", html);
            Assert.Contains("<td style=\"text-align:right\">2 700 000,00</td>", html);

            // A procedure name containing "--" is refused: the action answers 500 with a message
            // about an incorrect procedure name.
            var refused = site.Get($"/ModuleElement/DWHDiagram/{site.CreateElementOnPage(9, "sp:dwh_budget_chart--x;color:#000")}");
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("Некорректное имя хранимой процедуры", refused.Content.ReadAsStringAsync().Result);
        }
    }
}

/*
 * Generates a report element for a fixed current date, follows the frameset and frame pages
 * published under TEMP, reads the generated sheet, then moves the date and checks that the refresh
 * action rebuilds the report for it.
 */
using System.Net;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Элемент-отчет: формирование по данным на текущую дату, фреймы, обновление
    /// </summary>
    public class ReportTests
    {
        [Fact]
        public void ReportIsGeneratedShownInFramesAndRefreshed()
        {
            using var site = new Site();
            site.SignIn();
            site.SetDate("01.12.2026");
            // шаблон варианта - формула с настройкой печати, значение которой содержит ее имя (bks.sql)
            int element = site.CreateElementOnPage(1, "VAR_BUDGET_EXEC");

            string frameset = Site.FrameSource(site.GetText($"/ModuleElement/Report/{element}"));
            // The frameset address carries the report code and the current date as yyyyMMdd.
            Assert.StartsWith("/TEMP/CustomReport/cr1_fs.html?link=VAR_BUDGET_EXEC&date=20261201", frameset);
            string framesetHtml = site.GetText(frameset);
            Assert.Contains("/TEMP/CustomReport/cr1_1.html", framesetHtml);
            // Sheets live under a folder named by code and date, so each date gets its own file.
            string report = site.GetText("/TEMP/Report/VAR_BUDGET_EXEC/report20261201.files/Sheet_1_1.htm");
            Assert.Contains("Исполнение бюджета на дату", report);
            Assert.Contains("<td>Общегосударственные вопросы</td><td>1200000,00</td><td>350000,00</td>", report);
            // The frame page links back to RefreshReport for this element.
            Assert.Contains($"ModuleElement/RefreshReport/{element}/", site.GetText("/TEMP/CustomReport/cr1_1.html"));

            site.SetDate("01.06.2026");
            var refreshed = site.Get($"/ModuleElement/RefreshReport/{element}");
            Assert.Equal(HttpStatusCode.Redirect, refreshed.StatusCode);
            Assert.StartsWith("/TEMP/CustomReport/cr1_fs.html?link=VAR_BUDGET_EXEC&date=20260601", Site.Location(refreshed));
            // The second column changes with the date while the first stays the same.
            Assert.Contains("<td>Общегосударственные вопросы</td><td>1200000,00</td><td>100000,00</td>",
                site.GetText("/TEMP/Report/VAR_BUDGET_EXEC/report20260601.files/Sheet_1_1.htm"));
        }
    }
}

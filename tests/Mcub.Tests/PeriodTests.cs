using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Период и текущая дата (Ajax/SetPeriodAndDate, хранятся через set_val, читаются через Base.Time)
    /// </summary>
    public class PeriodTests
    {
        static string Period(Site site, string begin, string end, string current)
        {
            Assert.Equal("{\"isSuccess\":true}", site.GetText($"/Ajax/SetPeriodAndDate?begin={begin}&end={end}&current={current}"));
            string html = site.GetText("/");
            // The text starts after the '>' of the opening tag, so attributes such as data-current
            // are skipped. Whitespace is collapsed so line breaks in the markup do not matter.
            int start = html.IndexOf(">", html.IndexOf("<span id=\"period\"")) + 1;
            return System.Text.RegularExpressions.Regex.Replace(html.Substring(start, html.IndexOf("</span>", start) - start), @"\s+", " ").Trim();
        }

        [Fact]
        public void PeriodIsStoredSwappedAndCurrentDateClamped()
        {
            using var site = new Site();
            site.SignIn();
            // EndsWith ignores any text in the span before the period.
            Assert.EndsWith("Период: 01.02.2026 — 30.04.2026, текущая дата: 15.03.2026", Period(site, "01.02.2026", "30.04.2026", "15.03.2026"));
            // начало позже конца - меняются местами, текущая дата позже конца - конец периода
            Assert.EndsWith("Период: 01.01.2026 — 31.03.2026, текущая дата: 31.03.2026", Period(site, "31.03.2026", "01.01.2026", "15.05.2026"));
            // текущая дата раньше начала - начало периода
            Assert.EndsWith("Период: 01.01.2026 — 31.03.2026, текущая дата: 01.01.2026", Period(site, "01.01.2026", "31.03.2026", "01.12.2025"));
        }
    }
}

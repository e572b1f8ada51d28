/*
 * Checks document list elements: which fields the list shows, paging with signature and opened
 * marks, print forms, attached primary images, signing selected documents, and the paged, filtered
 * pickers used to choose element values. Each test makes its own elements on fresh pages, so only
 * the documents and dictionaries held by the site are shared.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace Mcub.Tests
{
    /// <summary>
    /// Список документов, печать, первичные образы; подпись; поля списка; выбор значений элемента
    /// </summary>
    public class DocumentTests
    {
        [Fact]
        public void DocumentListShowsChosenFieldsPageByPageWithMarks()
        {
            using var site = new Site();
            site.SignIn();
            int element = site.CreateElementOnPage(4, "DOC_PAYORDER");
            site.CreateElementOnPage(4, "DOC_PAYORDER");
            // вид документов, выбранный в двух элементах, предлагается один раз
            string properties = site.GetText("/Admin/DocumentListProperties");
            // Splitting on the option markup gives one more piece than there are occurrences, so
            // after Skip(1) one piece remains per occurrence and Assert.Single demands exactly
            // one.
            Assert.Single(properties.Split("<option value=\"DOC_PAYORDER\">Платежные поручения</option>").Skip(1));
            Assert.True(site.Json("/Ajax/SaveDocListProps?fields=NUMBER,SUMMA,CORR_NAME&docCode=DOC_PAYORDER").GetBoolean());
            // The answer is a flat array of triples: a "1" or "0" flag for whether the field is
            // chosen, the field code, and its caption.
            var fields = site.Json("/Dictionary/GetDocumentFields?server=&db=&docCode=DOC_PAYORDER").EnumerateArray().Select(x => x.GetString()).ToArray();
            Assert.Equal(new[] { "1", "NUMBER", "Номер", "0", "DATE", "Дата", "1", "SUMMA", "Сумма", "1", "CORR_NAME", "Получатель", "0", "PURPOSE", "Назначение" }, fields);

            string first = site.GetText($"/ModuleElement/DocumentList/{element}");
            // Only the chosen fields become columns, followed by the signature and opened columns.
            Assert.Contains("<th>Номер</th><th>Сумма</th><th>Получатель</th><th>ЭЦП</th><th>Открыт</th>", first);
            // Each row carries one docCheck checkbox, so pieces minus one is the row count: 20 of
            // 25 documents on page one, leaving 5 for page two.
            Assert.Equal(20, first.Split("class=\"docCheck\"").Length - 1);
            Assert.Contains("Страница 1 из 2 (документов: 25)", first);
            Assert.Contains("<tr id=\"doc1025\">", first);

            string second = site.GetText($"/Document/List?moduleElementId={element}&page=2");
            Assert.Equal(5, second.Split("class=\"docCheck\"").Length - 1);
            // Document 1001 is signed and opened while 1005 is neither, which shows as empty
            // cells.
            Assert.Contains("<td class=\"eds\">Подписан</td><td class=\"od\">Открыт</td>", Site.DocRow(second, "1001"));
            Assert.Contains("<td class=\"eds\"></td><td class=\"od\"></td>", Site.DocRow(second, "1005"));
            // Raw markup is read here, so the thousands separator appears as the non-breaking
            // space entity.
            Assert.Contains("<td>1&#160;000,50</td>", Site.DocRow(second, "1001"));
        }

        [Fact]
        public void PrintFormIsShownForBothPrintSettings()
        {
            using var site = new Site();
            site.SignIn();
            int payorders = site.CreateElementOnPage(4, "DOC_PAYORDER", "Поручения");
            // The heading starts with the page title, which Unique extends with a suffix, so only
            // the prefix is matched.
            string frame = site.GetText($"/Document/PrintDoc/{payorders}?link=1001");
            Assert.Contains("<h3 style=\"margin:4px\">Поручения", frame);
            // The printed form itself is loaded from the frame's source address.
            string print = site.GetText(Site.FrameSource(frame));
            Assert.Contains("<td>1</td>", print);
            Assert.Contains("Подписан ЭЦП", print);
            Assert.Contains("id='edsImage'", print);

            // The contract print setting gives a plain table without the signature image.
            int contracts = site.CreateElementOnPage(4, "DOC_CONTRACT");
            print = site.GetText(Site.FrameSource(site.GetText($"/Document/PrintDoc/{contracts}?link=2002")));
            Assert.Contains("<td>Д-2</td><td>ИП Иванов</td><td>98000,00</td>", print);
            Assert.DoesNotContain("edsImage", print);
            // Printing through an element created with type 0 fails with 500.
            Assert.Equal(HttpStatusCode.InternalServerError, site.Get($"/Document/PrintDoc/{site.CreateElementOnPage(0, "")}?link=1001").StatusCode);
        }

        [Fact]
        public void PrimaryImagesAreListedAndDownloaded()
        {
            using var site = new Site();
            site.SignIn();
            int element = site.CreateElementOnPage(4, "DOC_PAYORDER");
            // MenuId carries the element id; each source entry gives a file name and whether it
            // has a signature.
            var sources = site.Json($"/Ajax/GetDocSources?MenuId={element}&DocId=1001").EnumerateArray().ToList();
            Assert.Equal(new[] { "Скан платежного поручения 1.txt", "Договор к поручению 1.txt" }, sources.Select(x => x.GetProperty("Filename").GetString()));
            Assert.True(sources[0].GetProperty("HasSign").GetBoolean());
            Assert.False(sources[1].GetProperty("HasSign").GetBoolean());

            var response = site.Get($"/Document/Source?moduleElementId={element}&docId=1001&id=2");
            // Downloading a source answers with a redirect to the stored file rather than the
            // content.
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            string location = Site.Location(response);
            Assert.EndsWith("/contract_1001.txt", location);
            // The Location is absolute, so only its path and query are requested through the
            // client's base address.
            Assert.StartsWith("Договор к платежному поручению №1", site.GetText(new Uri(location).PathAndQuery));
            // An unknown source id yields 500.
            Assert.Equal(HttpStatusCode.InternalServerError, site.Get($"/Document/Source?moduleElementId={element}&docId=1001&id=99").StatusCode);
        }

        [Fact]
        public void SelectedDocumentsAreSigned()
        {
            using var site = new Site();
            site.SignIn();
            int element = site.CreateElementOnPage(4, "DOC_CONTRACT");
            // Each pair holds a document link and the text to be signed for it.
            var texts = site.Json($"/Ajax/SignGetTexts?links=2001,2002&meid={element}").EnumerateArray().ToList();
            Assert.Equal("2001", texts[0].GetProperty("Key").GetString());
            Assert.Equal("Документ №Д-1 от 01.03.2026 на сумму 150000.00, получатель ООО \"Ромашка\"", texts[0].GetProperty("Value").GetString());

            // Signs are matched to links by position; the second is empty, so only the first
            // document is signed and the answer reports one of two.
            var answer = site.Post("/Ajax/SignSetSigns", ("links", "2001,2002"), ("signs", "STUB1A2B,"), ("meid", element.ToString()));
            Assert.Equal("Подписано документов: 1 из 2", JsonDocument.Parse(answer.Content.ReadAsStringAsync().Result).RootElement.GetProperty("errmsg").GetString());
            string list = site.GetText($"/ModuleElement/DocumentList/{element}");
            Assert.Contains("<td class=\"eds\">Подписан</td>", Site.DocRow(list, "2001"));
            Assert.Contains("<td class=\"eds\"></td>", Site.DocRow(list, "2002"));

            // A type 0 element is refused with a message that the element type does not match a
            // document list.
            var refused = site.Get($"/Ajax/SignGetTexts?links=2001&meid={site.CreateElementOnPage(0, "")}");
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("Тип элемента меню не соответсвует типу списка документов", refused.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ValuePickersFilterAndPage()
        {
            using var site = new Site();
            site.SignIn();
            // Posts the grid paging form: qtype names the field to filter, query the text, rp the
            // rows per page and page the page number, with server and db left empty.
            JsonElement Pick(string action, string qtype, string query, int rp, int page) =>
                JsonDocument.Parse(site.Post("/Dictionary/" + action, ("server", ""), ("db", ""), ("qtype", qtype), ("query", query),
                    ("rp", rp.ToString()), ("page", page.ToString())).Content.ReadAsStringAsync().Result).RootElement;

            var reports = Pick("GetAllowedReports", "Name", "испол", 15, 1);
            Assert.Equal(1, reports.GetProperty("total").GetInt32());
            Assert.Equal("VAR_BUDGET_EXEC", reports.GetProperty("rows")[0].GetProperty("id").GetString());
            Assert.Equal(0, Pick("GetAllowedReports", "Code", "NOPE", 15, 1).GetProperty("total").GetInt32());

            // With one row per page and two matching codes, page two holds the second match alone.
            var documents = Pick("GetAllowedDocuments", "Code", "DOC", 1, 2);
            Assert.Equal(2, documents.GetProperty("total").GetInt32());
            Assert.Equal("DOC_PAYORDER", documents.GetProperty("rows")[0].GetProperty("id").GetString());
            Assert.Equal(1, documents.GetProperty("rows").GetArrayLength());

            var accounts = Pick("GetAllowedAccStates", "Name", "счетам", 15, 1);
            Assert.Equal(new[] { "80", "81" }, accounts.GetProperty("rows").EnumerateArray().Select(x => x.GetProperty("id").GetString()));
        }
    }
}

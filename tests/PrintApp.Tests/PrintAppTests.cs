/*
 * Exercises PrintApp through one shared AppFixture: tests post JSON to its endpoints and check the
 * text extracted from the returned PDFs, publish commands and wait for the forms those commands
 * open, and call the UserAuth and HttpApi helpers directly. The fixture's Backend serves the
 * template, data rows, save and version URLs, so the expected rows such as "1 铅笔 12" come from it.
 * IClassFixture gives every test the same fixture, so effects like the saved template and log.txt
 * persist from one test to the next.
 */
using Newtonsoft.Json.Linq;
using PrintApp.WinForm;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalleRix.Common;

namespace PrintApp.Tests
{
    public class PrintAppTests : IClassFixture<AppFixture>
    {
        private const string Token = "token-123";
        private const string Mburl = AppFixture.Backend + "mb?id=1";
        private const string Listurl = AppFixture.Backend + "list";
        private AppFixture app;

        public PrintAppTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Checks that code is 0 before decoding, so a failed reply fails here as a code mismatch
        /// rather than as a null or base64 error; then the first data entry's pdf field is decoded
        /// and its text extracted.
        /// </summary>
        private static string Base64PdfText(JObject reply)
        {
            Assert.Equal(0, (int)reply["code"]);
            return AppFixture.PdfText(Convert.FromBase64String((string)reply["data"][0]["pdf"]));
        }

        [Fact]
        public void SendMsgEchoesCmd()
        {
            Assert.Equal("print", (string)app.PostJson("sendMsg", new { cmd = "print" })["cmd"]);
        }

        [Fact]
        public void GetPdfPrintsTheTemplatesOwnRows()
        {
            HttpContent pdf = app.Post("getPdf", new { token = Token, mburl = Mburl });
            string text = AppFixture.PdfText(pdf.ReadAsByteArrayAsync().Result);
            Assert.Contains("1 铅笔 12", text);
            Assert.Contains("2 橡皮 5", text);
            Assert.DoesNotContain("直尺", text);
        }

        [Fact]
        public void GetPdfbase64PrintsTheAskedRowsOrElseTheTemplatesOwn()
        {
            // With dataurl and dataids "3,4" the rows come from the list URL, so rows 3 and 4
            // print and the template's own row 1 does not.
            string text = Base64PdfText(app.PostJson("getPdfbase64",
                new { token = Token, mburl = Mburl, dataurl = Listurl, dataids = "3,4" }));
            Assert.Contains("3 直尺 7", text);
            Assert.Contains("4 笔记本 30", text);
            Assert.DoesNotContain("铅笔", text);
            // Empty and null dataids are both expected to fall back to the template's own rows 1
            // and 2, so list row 3 must not appear.
            foreach (string dataids in new[] { "", null })
            {
                string own = Base64PdfText(app.PostJson("getPdfbase64",
                    new { token = Token, mburl = Mburl, dataurl = Listurl, dataids }));
                Assert.Contains("2 橡皮 5", own);
                Assert.DoesNotContain("直尺", own);
            }
        }

        [Fact]
        public void Base64AndFilestreamTurnAPdfModelIntoAPdf()
        {
            // The template's DataBand repeats over source "a" and prints field k, which zd names;
            // the second row has a null k, and only the first row's "行 甲" is asserted.
            object model = new
            {
                moban = "<Report><DataBand DataSource=\"a\"><TextObject Text=\"行 [a.k]\"/></DataBand></Report>",
                zd = new[] { new { field_name = "k" } },
                data = new[] { new { k = "甲" }, new { k = (string)null } },
            };
            Assert.Contains("行 甲", Base64PdfText(app.PostJson("base64", model)));
            HttpContent pdf = app.Post("filestream", model);
            Assert.Equal("application/pdf", pdf.Headers.ContentType.MediaType);
            Assert.Contains("行 甲", AppFixture.PdfText(pdf.ReadAsByteArrayAsync().Result));
        }

        [Fact]
        public void ABadTemplateGivesCode1()
        {
            // "<Report>" is an unclosed root element; the endpoint is expected to answer with code
            // 1 rather than fail the request.
            JObject badTemplate = app.PostJson("base64", new { moban = "<Report>", zd = new object[0], data = new object[0] });
            Assert.Equal(1, (int)badTemplate["code"]);
        }

        [Fact]
        public void APrintCommandPreviewsTheAskedRows()
        {
            app.Publish(new { cmd = "print", token = Token, mburl = Mburl, dataurl = AppFixture.Backend + "data", dataids = "2,3" });
            Form preview = app.WaitForForm(form => form.Text == "预览");
            // The preview form lives on the UI thread, so its ListBox is read through Invoke; the
            // first line is skipped and only data lines are compared, with rows 2 and 3 taken from
            // the data URL.
            string[] lines = (string[])preview.Invoke((Func<string[]>)(() =>
                preview.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray()));
            // Closing before the assert keeps a failing check from leaving the preview open for
            // later tests.
            preview.Invoke((Action)preview.Close);
            Assert.Equal(new[] { "2  橡皮  5", "3  直尺  7" }, lines.Skip(1));
        }

        [Fact]
        public void AnEditCommandSavesTheEditedTemplate()
        {
            app.Publish(new { cmd = "edit", token = Token, mburl = Mburl, baocunurl = AppFixture.Backend + "save?id=1" });
            EditForm edit = (EditForm)app.WaitForForm(form => form is EditForm && form.Text == "编辑-出库单");
            edit.Invoke((Action)(() =>
            {
                // The designer's text box holds the template XML; changing the title and then
                // clicking the first menu's third item saves it to the save URL.
                TextBox frx = edit.designer.Controls.OfType<TextBox>().Single();
                frx.Text = frx.Text.Replace("Text=\"出库单\"", "Text=\"出库单(改)\"");
                edit.designer.MainMenu.Items[0].SubItems[2].MenuItem.PerformClick();
            }));
            // Save shows the server's message; the test closes it.
            Form message = app.WaitForForm(form => form.GetType().Name == "MessageBoxForm");
            message.Invoke((Action)message.Close);
            edit.Invoke((Action)edit.Close);
            // Reading the template back from the backend confirms the save reached the server, not
            // just the editor.
            Assert.Contains("出库单(改)", HttpApi.CallMbDataAsync(Mburl, Token).Result.Moban);
        }

        [Fact]
        public void AnUnknownCommandIsOnlyLogged()
        {
            // Open forms are counted on the UI thread so the end of the test can show that neither
            // message opened a window.
            int before = (int)app.Form.Invoke((Func<int>)(() => Application.OpenForms.Count));
            app.Publish(new { cmd = "scan", token = Token, mburl = Mburl });
            app.Publish("not json");
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            // Polls for up to 100 × 100 ms = 10 s until the invalid message has been logged.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("not json")); i++)
            {
                Thread.Sleep(100);
            }
            // The extra second gives any form the "scan" command might open time to appear before
            // the count is compared.
            Thread.Sleep(1000);
            Assert.Contains("\"cmd\":\"scan\"", File.ReadAllText(log));
            Assert.Equal(before, (int)app.Form.Invoke((Func<int>)(() => Application.OpenForms.Count)));
        }

        [Fact]
        public void EachUserAuthCallIsRecordedByTheHelper()
        {
            // Pointing path at the test output folder makes the helpers write the
            // PrintApp.exe.config that is read back below.
            UserAuth.path = AppDomain.CurrentDomain.BaseDirectory;
            Assert.Equal("ok", UserAuth.souciQidong());
            Assert.Equal("ok", UserAuth.setUri());
            Assert.Equal("ok", UserAuth.setQidong("1"));
            Assert.Equal("ok", UserAuth.setConfig("mqtt", "127.0.0.1:1884").Result);
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(UserAuth.path, "PrintApp.exe.config") };
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal("1", settings["souci"].Value);
            Assert.Equal("1", settings["seturl"].Value);
            Assert.Equal("1", settings["PowerBoot"].Value);
            Assert.Equal("127.0.0.1:1884", settings["mqtt"].Value);
        }

        [Fact]
        public void TheVersionCheckReadsTheBackendsVersion()
        {
            Assert.Equal("1.0.1", HttpApi.CallVerAsync(AppFixture.Backend + "ver").Result.Ver);
        }
    }
}

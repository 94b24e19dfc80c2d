using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrintApp.WinForm;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using UglyToad.PdfPig;

namespace PrintApp.Tests
{
    /// <summary>
    /// The backend stand-in, and MainForm on its own UI thread as Program starts it, with the
    /// settings of this project's App.config. The MQTT broker is the machine's mosquitto.
    /// </summary>
    public class AppFixture
    {
        public const string Backend = "http://localhost:5091/";
        public const string Api = "http://localhost:5090/api/Print/";
        public MainForm Form;
        private HttpClient client = new HttpClient();

        public AppFixture()
        {
            // Backend.Program.Main never returns, so the thread is a background thread and does
            // not keep the test process alive.
            new Thread(() => global::Backend.Program.Main(new[] { Backend })) { IsBackground = true }.Start();
            ManualResetEventSlim loaded = new ManualResetEventSlim();
            Thread ui = new Thread(() =>
            {
                Form = new MainForm(0);
                // Attached after the constructor has wired Main_Load, so this runs once Main_Load
                // returns at its first await or its end, by which point the web host has started
                // and MQTT has been tried.
                Form.Load += (sender, e) => loaded.Set();
                Application.Run(Form);
            });
            ui.IsBackground = true;
            // Windows Forms needs a single-threaded apartment on the thread that runs the message
            // loop.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The result of Wait is not checked, so after 60 seconds the constructor goes on even
            // if Load has not run.
            loaded.Wait(TimeSpan.FromSeconds(60));
        }

        public HttpContent Post(string action, object model)
        {
            StringContent json = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            // Blocks on the request and returns the content for any status code, so error replies
            // are passed back to the test as well.
            return client.PostAsync(Api + action, json).Result.Content;
        }

        public JObject PostJson(string action, object model)
        {
            return JObject.Parse(Post(action, model).ReadAsStringAsync().Result);
        }

        public static string PdfText(byte[] pdf)
        {
            using (PdfDocument document = PdfDocument.Open(pdf))
            {
                // Words are joined by single spaces across all pages, so line and page breaks are
                // lost and tests can match on word sequences only.
                return string.Join(" ", document.GetPages().SelectMany(page => page.GetWords()).Select(word => word.Text));
            }
        }

        public void Publish(object command)
        {
            // A string payload is sent as is, which allows malformed JSON; anything else is
            // serialized to JSON first.
            string payload = command as string ?? JsonConvert.SerializeObject(command);
            // With -s mosquitto_pub reads the whole message from standard input, and closing that
            // stream ends the message.
            ProcessStartInfo start = new ProcessStartInfo("mosquitto_pub", "-h localhost -t PrintAppTest -s");
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(payload);
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The first open form that fits, looked for on the UI thread for up to 20 seconds.
        /// </summary>
        public Form WaitForForm(Func<Form, bool> fits)
        {
            // 200 tries with 100 ms sleeps give the 20-second limit.
            for (int i = 0; i < 200; i++)
            {
                // Form.Invoke runs the query on the UI thread, where the form list is kept, and
                // waits for its result.
                Form found = (Form)Form.Invoke((Func<Form>)(() => Application.OpenForms.Cast<Form>().FirstOrDefault(fits)));
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("no such form");
        }
    }
}

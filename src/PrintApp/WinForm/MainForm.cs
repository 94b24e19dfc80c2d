using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Mqtt;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZalleRix;
using ZalleRix.Common;
using ZalleRix.Model;

namespace PrintApp.WinForm
{
    public class MainForm : Form
    {
        /// <summary>
        /// Kept so Main_FormClosed can stop the web interface when the window closes.
        /// </summary>
        private IWebHost host;
        /// <summary>
        /// Left null when the connection fails in Main_Load, which is why Main_FormClosed uses a
        /// null-conditional call.
        /// </summary>
        private MqttClient mqtt;
        /// <summary>
        /// Appends to log.txt beside the executable; it receives MQTT connection failures and every
        /// incoming payload.
        /// </summary>
        private Logger logger = new Logger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"));
        private Label labelDizhi;
        private CheckBox checkBoxQidong;
        private Button buttonUri;
        private Label labelMqtt;
        private TextBox textBoxMqtt;
        private Button buttonBaocun;
        private Label labelJieguo;
        private IContainer components;

        /// <summary>
        /// k is 1 when started at boot, and the window then starts minimized.
        /// </summary>
        public MainForm(int k)
        {
            InitializeComponent();
            if (k == 1)
            {
                this.WindowState = FormWindowState.Minimized;
            }
        }

        private async void Main_Load(object sender, EventArgs e)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            string dizhi = "http://localhost:" + settings["port"];
            // The host is started before the MQTT attempt, so the HTTP interface runs even when
            // the broker cannot be reached.
            host = WebHost.CreateDefaultBuilder().UseStartup<Startup>().UseUrls(dizhi).Build();
            host.Start();
            string zhuangtai = "已连接";
            try
            {
                // The setting must be host:port, e.g. "localhost:1883" gives host "localhost" and
                // port 1883; a missing colon or a missing setting throws here and lands in the
                // catch below, which shows 未连接.
                string[] mqttDizhi = settings["mqtt"].Split(':');
                mqtt = new MqttClient();
                // The handler is attached before Connect and Subscribe so that no message can
                // arrive before it exists.
                mqtt.MessageReceived += Mqtt_MessageReceived;
                // A fresh GUID in "N" form (32 hex digits, no hyphens) makes each start use its
                // own client id, so two instances do not collide on the broker.
                mqtt.Connect(mqttDizhi[0], int.Parse(mqttDizhi[1]), "PrintApp-" + Guid.NewGuid().ToString("N"));
                mqtt.Subscribe(settings["topic"]);
            }
            catch (Exception ex)
            {
                // Drops the half-made client so close-time cleanup skips Disconnect.
                mqtt = null;
                zhuangtai = "未连接";
                logger.WriteLog("MQTT连接失败: " + ex.Message);
            }
            labelDizhi.Text = "接口地址: " + dizhi + "\r\nMQTT " + settings["mqtt"] + ": " + zhuangtai;
            checkBoxQidong.Checked = settings["PowerBoot"] == "1";
            textBoxMqtt.Text = settings["mqtt"];
            // 首次启动
            if (settings["souci"] != "1")
            {
                labelJieguo.Text = UserAuth.souciQidong();
            }
            if (!string.IsNullOrEmpty(settings["verurl"]))
            {
                // The await lets the window finish loading while the request runs; a null result
                // shows nothing.
                VerModel ver = await HttpApi.CallVerAsync(settings["verurl"]);
                if (ver != null && ver.Ver != Application.ProductVersion)
                {
                    MessageBox.Show(ver.Msg + "\r\n" + ver.Url, "版本更新");
                }
            }
        }

        /// <summary>
        /// Runs on the MQTT reading thread; the command itself runs on the UI thread.
        /// </summary>
        private void Mqtt_MessageReceived(string topic, string payload)
        {
            // Logged before parsing, so payloads that fail to parse still appear in log.txt.
            logger.WriteLog(payload);
            MqttModel model;
            try
            {
                model = JsonConvert.DeserializeObject<MqttModel>(payload);
            }
            catch (JsonException)
            {
                // Malformed JSON is dropped without a reply.
                return;
            }
            // DeserializeObject returns null for an empty payload or the literal null, and these
            // are ignored.
            if (model != null)
            {
                // BeginInvoke queues the command and returns at once, so the reading thread is not
                // blocked while a print runs or a form opens, and the forms are created on the
                // thread that runs their message loop.
                this.BeginInvoke((Action)(() => Zhixing(model)));
            }
        }

        private void Zhixing(MqttModel model)
        {
            // Matching is exact and case-sensitive; any other Cmd, including null, does nothing.
            switch (model.Cmd)
            {
                case "print":
                    new PrintF(model.Token, model.Mburl, model.Dataurl, model.Dataids).Print();
                    break;
                case "edit":
                    new EditForm(model.Token, model.Mburl, model.Baocunurl).Show();
                    break;
            }
        }

        private void checkBoxQidong_Click(object sender, EventArgs e)
        {
            // Click is raised after CheckBox has toggled Checked, so the new state is sent:
            // ticking sends "1", unticking sends "0".
            labelJieguo.Text = UserAuth.setQidong(checkBoxQidong.Checked ? "1" : "0");
        }

        private void buttonUri_Click(object sender, EventArgs e)
        {
            labelJieguo.Text = UserAuth.setUri();
        }

        /// <summary>
        /// The new MQTT server is used from the next start.
        /// </summary>
        private async void buttonBaocun_Click(object sender, EventArgs e)
        {
            // The text is saved as typed with no format check; Main_Load later splits it at ':'
            // into host and port.
            labelJieguo.Text = await UserAuth.setConfig("mqtt", textBoxMqtt.Text);
        }

        protected override void WndProc(ref Message m)
        {
            // 另一个实例启动时, 还原并激活窗口
            if (m.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                this.WindowState = FormWindowState.Normal;
                this.Activate();
            }
            // Every message, including this one, still goes on to the default processing.
            base.WndProc(ref m);
        }

        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Either field can be null if Main_Load stopped before assigning it.
            mqtt?.Disconnect();
            host?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelDizhi = new Label();
            this.checkBoxQidong = new CheckBox();
            this.buttonUri = new Button();
            this.labelMqtt = new Label();
            this.textBoxMqtt = new TextBox();
            this.buttonBaocun = new Button();
            this.labelJieguo = new Label();
            this.SuspendLayout();
            // 
            // labelDizhi
            // 
            this.labelDizhi.Location = new Point(12, 12);
            this.labelDizhi.Name = "labelDizhi";
            this.labelDizhi.Size = new Size(400, 36);
            this.labelDizhi.TabIndex = 0;
            // 
            // checkBoxQidong
            // 
            this.checkBoxQidong.Location = new Point(12, 56);
            this.checkBoxQidong.Name = "checkBoxQidong";
            this.checkBoxQidong.Size = new Size(120, 24);
            this.checkBoxQidong.TabIndex = 1;
            this.checkBoxQidong.Text = "开机自启";
            this.checkBoxQidong.Click += new EventHandler(checkBoxQidong_Click);
            // 
            // buttonUri
            // 
            this.buttonUri.Location = new Point(140, 54);
            this.buttonUri.Name = "buttonUri";
            this.buttonUri.Size = new Size(120, 28);
            this.buttonUri.TabIndex = 2;
            this.buttonUri.Text = "设置URL协议";
            this.buttonUri.Click += new EventHandler(buttonUri_Click);
            // 
            // labelMqtt
            // 
            this.labelMqtt.Location = new Point(12, 96);
            this.labelMqtt.Name = "labelMqtt";
            this.labelMqtt.Size = new Size(90, 24);
            this.labelMqtt.TabIndex = 3;
            this.labelMqtt.Text = "MQTT服务器";
            // 
            // textBoxMqtt
            // 
            this.textBoxMqtt.Location = new Point(104, 94);
            this.textBoxMqtt.Name = "textBoxMqtt";
            this.textBoxMqtt.Size = new Size(200, 24);
            this.textBoxMqtt.TabIndex = 4;
            // 
            // buttonBaocun
            // 
            this.buttonBaocun.Location = new Point(312, 92);
            this.buttonBaocun.Name = "buttonBaocun";
            this.buttonBaocun.Size = new Size(80, 28);
            this.buttonBaocun.TabIndex = 5;
            this.buttonBaocun.Text = "保存";
            this.buttonBaocun.Click += new EventHandler(buttonBaocun_Click);
            // 
            // labelJieguo
            // 
            this.labelJieguo.Location = new Point(12, 132);
            this.labelJieguo.Name = "labelJieguo";
            this.labelJieguo.Size = new Size(400, 48);
            this.labelJieguo.TabIndex = 6;
            // 
            // MainForm
            // 
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(424, 188);
            this.Controls.Add(this.labelDizhi);
            this.Controls.Add(this.checkBoxQidong);
            this.Controls.Add(this.buttonUri);
            this.Controls.Add(this.labelMqtt);
            this.Controls.Add(this.textBoxMqtt);
            this.Controls.Add(this.buttonBaocun);
            this.Controls.Add(this.labelJieguo);
            this.Name = "MainForm";
            this.Text = "打印服务";
            this.Load += new EventHandler(Main_Load);
            this.FormClosed += new FormClosedEventHandler(Main_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

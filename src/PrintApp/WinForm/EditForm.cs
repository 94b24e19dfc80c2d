/*
 * Opens a report template in the embedded designer for editing and uploads it on save. The
 * constructor only stores the token and two URLs. The Load handler builds the designer, fetches
 * the template and its data over HTTP, and turns the data into a string-only table registered as
 * source "a". It also wires the designer's Save command to baocunClick, which posts the serialized
 * layout back. If the fetch returns null, the form closes.
 */
using FastReport.Design.StandardDesigner;
using FastReport.Utils;
using ZalleRix.Common;
using ZalleRix.Model;
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Windows.Forms;

namespace PrintApp.WinForm
{
    public class EditForm : Form
    {
        public DesignerControl designer;
        private string token, mburl, baocunurl;
        private FastReport.Report report;
        private IContainer components;

        public EditForm(string token, string mburl, string baocunurl)
        {
            InitializeComponent();
            this.token = token;
            this.mburl = mburl;
            this.baocunurl = baocunurl;
        }

        private async void Edit_Load(object sender, EventArgs e)
        {
            this.Activate();
            Res.LocaleFolder = AppDomain.CurrentDomain.BaseDirectory + "Localization";
            Res.LoadLocale((AppDomain.CurrentDomain.BaseDirectory + "Localization\\Chinese (Simplified).frl").ToUpper());
            // Initialize the StandardDesigner control
            designer = new DesignerControl();
            designer.Dock = DockStyle.Fill;
            designer.ShowMainMenu = true;
            // All items are captured before removal, so these indexes refer to the designer's
            // original menu layout.
            designer.MainMenu.Items[0].SubItems.RemoveRange(new FastReport.DevComponents.DotNetBar.BaseItem[] {
                 designer.MainMenu.Items[0].SubItems[2],
                 designer.MainMenu.Items[0].SubItems[3],
                 designer.MainMenu.Items[0].SubItems[4],
                 designer.MainMenu.Items[0].SubItems[7],
                 designer.MainMenu.Items[0].SubItems[8],
                 designer.MainMenu.Items[0].SubItems[9],
                 designer.MainMenu.Items[0].SubItems[14],
                });
            designer.MainMenu.Items[7].SubItems.RemoveAt(1);
            this.Controls.Add(designer);
            report = new FastReport.Report();
            MbModel data = await HttpApi.CallMbDataAsync(mburl, token);

            if (data != null)
            {
                this.Text = "编辑-" + data.Mbmc;
                DataTable table = new DataTable();
                foreach (var item in data.Zd)
                {
                    // Each Zd entry names a column through field_name, and every column is typed
                    // string so values of any type fit.
                    table.Columns.Add(item["field_name"], typeof(string));
                }
                foreach (var item in data.Data)
                {
                    DataRow row = table.NewRow();
                    foreach (var zd in data.Zd)
                    {
                        // Null values become empty strings, and others are stored through
                        // ToString, so a number 12 becomes "12".
                        row[zd["field_name"]] = item[zd["field_name"]]==null?"":item[zd["field_name"]].ToString();
                    }
                    table.Rows.Add(row);
                }

                report.LoadFromString(data.Moban);
                report.RegisterData(table, "a");
                designer.Report = report;
                // This index is read after the removal above, so it now points at the item
                // originally at index 5, not the removed one.
                designer.MainMenu.Items[0].SubItems[2].Enabled = true;
                // Routes the designer's Save command to baocunClick, which uploads the layout to
                // baocunurl.
                designer.cmdSave.CustomAction += baocunClick;
                designer.RefreshLayout();

            }
            else
            {
                // With no data there is nothing to edit, so the form closes.
                this.Close();
            }

        }

        private async void baocunClick(object sender, EventArgs e)
        {
            if (report != null)
            {
                // ReportResourceString carries the edited layout, and a non-null reply from the
                // server is shown to the user.
                var msg = await HttpApi.SaveMbDataAsync(baocunurl, token, report.ReportResourceString);
                if (msg != null)
                {
                    MessageBox.Show(msg);
                }

            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EditForm));
            this.SuspendLayout();
            // 
            // EditForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "EditForm";
            this.Load += new EventHandler(Edit_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

// Stand-in for the FastReport report designer, not the designer itself: the report's FRX in an
// editable text box under a plain menu; Save loads the edited text into the report and raises
// cmdSave.CustomAction.
using FastReport.DevComponents.DotNetBar;
using System;
using System.Windows.Forms;

namespace FastReport.Design.StandardDesigner
{
    public class DesignerControl : UserControl
    {
        public MenuBar MainMenu = new MenuBar();
        public DesignerCommand cmdSave = new DesignerCommand();
        private TextBox frxBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public DesignerControl()
        {
            foreach (string text in "文件|编辑|视图|插入|报表|数据|窗口|帮助".Split('|'))
            {
                MainMenu.Items.Add(new BaseItem(text));
            }
            foreach (string text in "新建|打开|新建页|新建对话框|关闭|保存|另存为|全部保存|导入|导出|页面设置|预览|打印|选项|退出".Split('|'))
            {
                MainMenu.Items[0].SubItems.Add(new BaseItem(text));
            }
            MainMenu.Items[7].SubItems.Add(new BaseItem("帮助内容"));
            MainMenu.Items[7].SubItems.Add(new BaseItem("关于"));
            BaseItem save = MainMenu.Items[0].SubItems[5];
            save.Enabled = false;
            save.MenuItem.Click += (sender, e) =>
            {
                Report.LoadFromString(frxBox.Text);
                cmdSave.OnCustomAction(this);
            };
            Controls.Add(frxBox);
            Controls.Add(MainMenu);
        }

        public Report Report { get; set; }

        public bool ShowMainMenu
        {
            set { MainMenu.Visible = value; }
        }

        /// <summary>
        /// In this stub the designer is only a text box of FRX text that RefreshLayout fills from
        /// Report, whereas FastReport's DesignerControl is a visual page designer; here the edited
        /// text reaches Report only through the Save menu item.
        /// </summary>
        public void RefreshLayout()
        {
            frxBox.Text = Report.ReportResourceString;
        }
    }

    public class MenuBar : MenuStrip
    {
        public MenuBar()
        {
            Items = new SubItemCollection(base.Items);
        }

        public new SubItemCollection Items { get; }
    }

    public class DesignerCommand
    {
        public event EventHandler CustomAction;

        internal void OnCustomAction(object sender)
        {
            CustomAction?.Invoke(sender, EventArgs.Empty);
        }
    }
}

namespace FastReport.DevComponents.DotNetBar
{
    public class BaseItem
    {
        public BaseItem(string text)
        {
            MenuItem = new ToolStripMenuItem(text) { Tag = this };
            SubItems = new SubItemCollection(MenuItem.DropDownItems);
        }

        public ToolStripMenuItem MenuItem { get; }
        public SubItemCollection SubItems { get; }

        public bool Enabled
        {
            get { return MenuItem.Enabled; }
            set { MenuItem.Enabled = value; }
        }
    }

    public class SubItemCollection
    {
        private ToolStripItemCollection items;

        public SubItemCollection(ToolStripItemCollection items)
        {
            this.items = items;
        }

        public BaseItem this[int index]
        {
            get { return (BaseItem)items[index].Tag; }
        }

        public void Add(BaseItem item)
        {
            items.Add(item.MenuItem);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void RemoveRange(BaseItem[] range)
        {
            foreach (BaseItem item in range)
            {
                items.Remove(item.MenuItem);
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Carpa.Web.Script;

namespace B2B_ImgManager
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment, which this attribute
        /// sets before any form is created.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }

    /// <summary>
    /// 图片目录发布: the fields set the AppUtils values SetUp reads; the buttons run SetUp's three jobs.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// All three buttons share this one SetUp, which reads its settings from the static
        /// AppUtils fields rather than from the form.
        /// </summary>
        SetUp setUp = new SetUp();
        TextBox server = new TextBox { Text = "127.0.0.1,3307" };
        ComboBox database = new ComboBox { Text = "b2b" };
        TextBox user = new TextBox();
        TextBox password = new TextBox { PasswordChar = '*' };
        TextBox imgDir = new TextBox();
        Label result = new Label { AutoSize = true };

        public MainForm()
        {
            Text = "B2B图片目录发布";
            Width = 520;
            Height = 280;
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            string[] names = { "服务器", "数据库", "用户名", "口令", "图片目录" };
            Control[] fields = { server, database, user, password, imgDir };
            for (int i = 0; i < fields.Length; i++)
            {
                table.Controls.Add(new Label { Text = names[i], AutoSize = true, Anchor = AnchorStyles.Left });
                fields[i].Dock = DockStyle.Fill;
                table.Controls.Add(fields[i]);
            }
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(NewButton("测试连接", TestConnection));
            buttons.Controls.Add(NewButton("读取图片路径", ReadImgDir));
            buttons.Controls.Add(NewButton("发布", Publish));
            table.Controls.Add(buttons);
            table.SetColumnSpan(buttons, 2);
            table.Controls.Add(result);
            table.SetColumnSpan(result, 2);
            Controls.Add(table);
        }

        static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Every handler calls this first, so SetUp always works with the text now in the fields.
        /// The values stay in AppUtils until the next click.
        /// </summary>
        void ApplyFields()
        {
            AppUtils.DataSource = server.Text;
            AppUtils.Catalog = database.Text;
            AppUtils.UserId = user.Text;
            AppUtils.PassWord = password.Text;
            AppUtils.ImgDir = imgDir.Text;
        }

        //测试连接并列出数据库
        void TestConnection(object sender, EventArgs e)
        {
            ApplyFields();
            // recode 0 means success. Any other value, or a missing recode (read as -1), shows
            // remsg and leaves the database list as it was.
            IHashObject ret = setUp.TestConnection_GetDatabaseList(AppUtils.DbConnection);
            if (ret.GetValue<int>("recode", -1) != 0)
            {
                result.Text = ret.GetValue<string>("remsg", "");
                return;
            }
            // The list is cleared only after a successful test, so a failed test keeps the names
            // from the last good one.
            database.Items.Clear();
            foreach (IHashObject db in ret.GetValue<IHashObjectList>("result"))
                database.Items.Add(db.GetValue<string>("name", ""));
            result.Text = "连接成功，数据库 " + database.Items.Count + " 个";
        }

        //读取图片路径及数据库ID
        void ReadImgDir(object sender, EventArgs e)
        {
            ApplyFields();
            // Here an exception is shown in the result label, whereas in TestConnection it goes up
            // to the form.
            try
            {
                IHashObject ret = setUp.GetImgDirFromDb();
                if (ret.GetValue<int>("recode", -1) != 0)
                {
                    result.Text = "读取图片路径失败";
                    return;
                }
                imgDir.Text = ret.GetValue<string>("picpath", "");
                result.Text = "数据库ID：" + ret.GetValue<string>("dbid", "");
            }
            catch (Exception ex)
            {
                result.Text = ex.Message;
            }
        }

        //发布
        void Publish(object sender, EventArgs e)
        {
            ApplyFields();
            // Publishing runs on a BackgroundWorker so the window stays responsive. The completed
            // handler runs on the UI thread, which lets it set result.Text.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += setUp.backgroundWorker_DoWork;
            // Error is checked first because reading Result after DoWork threw raises an
            // exception. Otherwise DoWork must leave a bool in Result for the cast to succeed.
            worker.RunWorkerCompleted += (s, args) =>
                result.Text = args.Error != null ? args.Error.Message : (bool)args.Result ? "发布成功" : "发布失败";
            result.Text = "正在发布...";
            worker.RunWorkerAsync();
        }
    }
}

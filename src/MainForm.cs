using System;
using System.Drawing;
using System.Windows.Forms;
using csExWB;

namespace itask
{
    /// <summary>
    /// The main window: lists the tasks shown by THIS SHOW TASK, each run by a click, and holds
    /// the tray icon and the browser that THIS LOAD runs scripts in.
    /// </summary>
    class MainForm : Form
    {
        private FlowLayoutPanel panelTasks = new FlowLayoutPanel();
        private NotifyIcon notifyIcon = new NotifyIcon();
        private cEXWB browser = new cEXWB();
        private ScriptEngine scriptEngine;
        private Timer timer = new Timer();

        public MainForm()
        {
            this.Text = Application.ProductName;
            this.ClientSize = new Size(320, 240);
            panelTasks.Name = "panelTasks";
            panelTasks.Dock = DockStyle.Fill;
            panelTasks.FlowDirection = FlowDirection.TopDown;
            this.Controls.Add(panelTasks);
            notifyIcon.Icon = SystemIcons.Application;
            notifyIcon.Text = Application.ProductName;
            notifyIcon.Visible = true;
            browser.Visible = false;
            this.Controls.Add(browser);
            scriptEngine = new ScriptEngine(browser, null, this.Text);
            browser.ScriptError += new ScriptErrorEventHandler(scriptEngine.onScriptError);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Context.init(this);
            Monitors.start();
            timer.Interval = 1000;
            timer.Tick += delegate { Monitors.tick(); };
            timer.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            timer.Stop();
            Midis.close();
            notifyIcon.Visible = false;
            base.OnFormClosing(e);
        }

        public void addTask(string taskName)
        {
            if (panelTasks.Controls.ContainsKey(taskName)) return;
            Button entry = new Button();
            entry.Name = taskName;
            entry.Text = taskName;
            entry.AutoSize = true;
            entry.Click += delegate { Tasks.performTask(taskName); };
            panelTasks.Controls.Add(entry);
        }

        public void removeTask(string taskName)
        {
            panelTasks.Controls.RemoveByKey(taskName);
        }

        public void showTip(string title, string content)
        {
            notifyIcon.ShowBalloonTip(3000, title, content, ToolTipIcon.Info);
        }

        public void showAlert(string title, string content)
        {
            MessageBox.Show(this, content, title);
        }

        public void execScript(string script)
        {
            scriptEngine.execScript(script);
        }
    }
}

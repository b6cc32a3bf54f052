using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static itask.Tests.Project;

namespace itask.Tests
{
    public class ThisTests
    {
        [Fact]
        public void ShownTasksAreEntriesOfTheMainWindowThatRunTheTask()
        {
            // THIS SHOW|TASK adds a button named after the task to the main window; THIS HIDE
            // removes it again.
            load("", "", "", task("tShow", "THIS SHOW|TASK|tEntry") + task("tEntry", "GLOBAL ADD|T_RUNS|1") + task("tHide", "THIS HIDE|TASK|tEntry"));
            Assert.True(Tasks.performTask("tShow"));
            Button entry = (Button)window.Controls.Find("tEntry", true)[0];
            Globals.setGlobal("T_RUNS", "0");
            entry.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(entry, new object[] { EventArgs.Empty });
            Assert.Equal("1", Globals.getGlobal("T_RUNS"));
            Assert.True(Tasks.performTask("tHide"));
            Assert.Empty(window.Controls.Find("tEntry", true));
        }

        [Fact]
        public void AlertShowsItsTitleAndValue()
        {
            string seen = null;
            // A Windows Forms timer ticks on the UI thread, so it still fires while the alert
            // holds up run. It closes the first form that is neither a scene nor the main window.
            Timer closer = new Timer();
            closer.Interval = 200;
            closer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f is SceneForm || f is MainForm) continue;
                    seen = f.Text;
                    closer.Stop();
                    f.Close();
                    break;
                }
            };
            closer.Start();
            Globals.setGlobal("T_WHO", "world");
            Assert.True(run(task("tAlert", "THIS SHOW|ALERT|Greeting|hello ${T_WHO}", "THIS SHOW|TIP|Tip|tip ${T_WHO}")));
            // The alert is already closed once run returns. The tip stays open and is looked up
            // after pumping.
            Assert.Equal("Greeting", seen);
            pump(200);
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => "tip world".Equals(f.Text));
        }

        [Fact]
        public void LoadRunsTheScriptInTheWindowsBrowser()
        {
            // The Guid makes the script unique, so the log match can only come from this call.
            string script = "alert('" + Guid.NewGuid() + "')";
            Assert.True(run(task("tLoad", "THIS LOAD|" + script)));
            // The browser stand-in has no script engine and answers with a script error.
            Assert.Contains("scene[itask] task[] script error at [about:blank]: no script engine in the browser stand-in: " + script, log());
        }

        /// <summary>
        /// The program itself, started as the README starts it: BOOT reloads it once, then the
        /// second boot exits.
        /// </summary>
        [Fact]
        public void TheProgramBootsReloadsAndExits()
        {
            // A fresh directory per run: the program reads projects/boot.xml below its working
            // directory.
            string dir = Path.Combine(Path.GetTempPath(), "itask-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "projects"));
            string flag = Path.Combine(dir, "booted.txt");
            // When the flag file exists, the three steps after FLOW IF run (append "second", exit,
            // return). Otherwise they are skipped, and "first" is written without append before
            // THIS RELOAD.
            File.WriteAllText(Path.Combine(dir, "projects", "boot.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\" ?><setting><monitors><monitor>BOOT</monitor></monitors><profiles>"
                + profile("boot", "BOOT", "=", "true", "boot") + "</profiles><scenes></scenes><tasks>"
                + task("boot", "FILE EXISTS|B_AGAIN|" + flag, "FLOW IF|B_AGAIN|=|true|3", "FILE SAVE|" + flag + "|second|true|utf-8", "THIS EXIT", "FLOW RETURN", "FILE SAVE|" + flag + "|first|false|utf-8", "THIS RELOAD")
                + "</tasks></setting>");
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\"");
            start.WorkingDirectory = dir;
            start.UseShellExecute = false;
            Process p = Process.Start(start);
            Assert.True(p.WaitForExit(60000));
            // The first process can exit before the reloaded one writes, so the file is polled for
            // up to 60 seconds.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end && !(File.Exists(flag) && File.ReadAllText(flag).Contains("second"))) System.Threading.Thread.Sleep(200);
            // "first" replaces any old content, and "second" is appended to it.
            Assert.Equal("firstsecond", File.ReadAllText(flag));
        }
    }
}

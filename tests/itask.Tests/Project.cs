using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace itask.Tests
{
    /// <summary>
    /// Loads a project file into a fresh projects folder through Context.init, as the main window
    /// does at start, and builds the XML of tasks for the tests.
    /// </summary>
    static class Project
    {
        /// <summary>
        /// One main window, shared by every test.
        /// </summary>
        public static MainForm window = new MainForm();

        /// <summary>
        /// Every call uses a new folder, so an edit in one test never reaches the files of another.
        /// </summary>
        public static string load(string monitors, string profiles, string scenes, string tasks)
        {
            string dir = Path.Combine(Path.GetTempPath(), "itask-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "test.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\" ?><setting><monitors>" + monitors + "</monitors><profiles>" + profiles + "</profiles><scenes>" + scenes + "</scenes><tasks>" + tasks + "</tasks></setting>");
            Context.PROJECT_DIR = dir;
            Context.init(window);
            return dir;
        }

        /// <summary>
        /// A task of actions, each written "TYPE OP|arg|arg…"; an action with a label starts
        /// "label:".
        /// </summary>
        public static string task(string name, params string[] actions)
        {
            StringBuilder xml = new StringBuilder("<task><name>" + name + "</name><actions>");
            foreach (string action in actions)
            {
                string[] parts = action.Split('|');
                string head = parts[0], label = "";
                // Only the first ":" splits off the label. The "|" split has already taken the
                // args apart.
                if (head.Contains(":"))
                {
                    label = head.Substring(0, head.IndexOf(':'));
                    head = head.Substring(head.IndexOf(':') + 1);
                }
                // The head must hold "TYPE OP" with a space, or typeOp[1] is out of range.
                string[] typeOp = head.Split(' ');
                xml.Append("<action type=\"" + typeOp[0] + "\" op=\"" + typeOp[1] + "\" label=\"" + label + "\"><args>");
                for (int i = 1; i < parts.Length; i++)
                {
                    // CDATA keeps "&" and "<" in args as written.
                    xml.Append("<arg><![CDATA[" + parts[i] + "]]></arg>");
                }
                xml.Append("</args></action>");
            }
            return xml.Append("</actions></task>").ToString();
        }

        public static string profile(string name, string global, string op, string value, string taskName)
        {
            // The op is in CDATA because ops such as "<" could not stand as plain element text.
            return "<profile global=\"" + global + "\"><enabled>true</enabled><name>" + name + "</name><op><![CDATA[" + op + "]]></op><value>" + value + "</value><task>" + taskName + "</task></profile>";
        }

        /// <summary>
        /// Loads the tasks and runs the first one.
        /// </summary>
        public static bool run(params string[] tasks)
        {
            load("", "", "", String.Join("", tasks));
            // 12 is the length of "<task><name>", which task() always writes first.
            string first = tasks[0].Substring(12, tasks[0].IndexOf("</name>") - 12);
            return Tasks.performTask(first);
        }

        /// <summary>
        /// What the program has logged so far.
        /// </summary>
        public static string log()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "itask.log");
            // FileShare.ReadWrite lets the log be read while the logger still has it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static void pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                // Window messages are processed so forms can show, paint and answer input during
                // the wait.
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }
}

/*
 * Holds process-wide static state: the main window and the projects folder. init creates that
 * folder if needed and then loads every XML file beneath it. For each file whose root element is
 * "setting", it passes that node to Monitors, Profiles, Tasks and Scenes in that order. The other
 * methods forward UI requests to the stored window, so init must run before any of them.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace itask
{
    class Context
    {
        /// <summary>
        /// Relative path, so it resolves against the current working directory, not against CTX.
        /// </summary>
        public static string PROJECT_DIR = "projects";

        public static string CTX = Application.StartupPath;

        public static MainForm window;

        public static void init(MainForm win)
        {            
            window = win;
            if (!Directory.Exists(PROJECT_DIR))
            {
                Directory.CreateDirectory(PROJECT_DIR);
            }
            string[] files = Directory.GetFiles(PROJECT_DIR, "*.xml", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                // The "*.xml" pattern can also match longer extensions such as ".xmlx", so only
                // names ending exactly in ".xml" go on.
                if (!file.EndsWith(".xml"))
                {
                    continue;
                }
                XmlDocument xdoc = new XmlDocument();
                // Load throws on malformed XML, and nothing here catches it, so one bad file stops
                // the loading of the files after it.
                xdoc.Load(file);
                XmlNode xnode = xdoc.SelectSingleNode("setting");
                if (null == xnode)
                {
                    continue;
                }
                Monitors.initMonitor(xnode);
                Profiles.initProfile(xnode);
                Tasks.initTask(xnode);
                Scenes.initScene(xnode);
            }            
        }

        public static void showTask(string taskName) {
            window.addTask(taskName);
        }

        public static void hideTask(string taskName)
        {
            window.removeTask(taskName);
        }

        public static void showTip(string title, string content) {
            window.showTip(title, content);
        }

        public static void showAlert(string title, string content) {
            window.showAlert(title, content);
        }

        public static void restart() {
            // The message loop ends here; Program restarts once the mutex is released.
            Program.restart = true;
            Application.Exit();
        }

        /// <summary>
        /// Unlike restart, this leaves Program.restart unset, so the process ends for good.
        /// </summary>
        public static void exit() {
            Application.Exit();
        }

        public static void execScript(string script) {
            window.execScript(script);
        }
    }
}

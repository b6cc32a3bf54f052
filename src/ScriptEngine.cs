using System;
using System.IO;
using csExWB;

namespace itask
{
    /// <summary>
    /// Runs and injects scripts and styles in the page of one browser of one scene.
    /// </summary>
    public class ScriptEngine
    {
        private cEXWB browser;
        private Action action;
        private string sceneName;

        public ScriptEngine(cEXWB browser, Action action, string sceneName)
        {
            this.browser = browser;
            this.action = action;
            this.sceneName = sceneName;
        }

        public void execScript(string script)
        {
            browser.ExecScript(script);
        }

        public void injectScriptBySource(string source)
        {
            addElement("<script type=\"text/javascript\">" + source + "</script>");
        }

        public void injectScriptByLocal(string path)
        {
            injectScriptBySource(File.ReadAllText(path));
        }

        public void injectScriptByUrl(string url)
        {
            addElement("<script type=\"text/javascript\" src=\"" + url + "\"></script>");
        }

        public void injectStyleBySource(string source)
        {
            addElement("<style type=\"text/css\">" + source + "</style>");
        }

        public void injectStyleByLocal(string path)
        {
            injectStyleBySource(File.ReadAllText(path));
        }

        public void injectStyleByUrl(string url)
        {
            addElement("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + url + "\" />");
        }

        /// <summary>
        /// The element goes at the end of the page's head, or of the page when it has none.
        /// </summary>
        private void addElement(string element)
        {
            string source = browser.DocumentSource;
            int head = source.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            browser.DocumentSource = (head < 0) ? source + element : source.Insert(head, element);
        }

        public void onScriptError(object sender, ScriptErrorEventArgs e)
        {
            Logger.Error(typeof(ScriptEngine), "scene[" + sceneName + "] task[" + ((null != action) ? action.TaskName : "") + "] script error at [" + e.url + "]: " + e.errorMessage);
        }

        public void onComplete(object sender, DocumentCompleteEventArgs e)
        {
            Logger.Debug(typeof(ScriptEngine), "scene[" + sceneName + "] loaded [" + e.url + "]");
        }
    }
}

// Stand-in for csExWB, the IE-based browser control (a renderer), which does not exist here.
// It keeps the page's source, read from the file or address given to Navigate or set through
// DocumentSource, shows it as text, raises DocumentComplete when a page is set, and runs no script:
// a script handed to it is reported through ScriptError.
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace csExWB
{
    public class ScriptErrorEventArgs : EventArgs
    {
        public string url;
        public string errorMessage;
    }

    public class DocumentCompleteEventArgs : EventArgs
    {
        public string url;
    }

    public delegate void ScriptErrorEventHandler(object sender, ScriptErrorEventArgs e);

    public delegate void DocumentCompleteEventHandler(object sender, DocumentCompleteEventArgs e);

    public class cEXWB : UserControl
    {
        private TextBox view = new TextBox();
        private string source = "";
        private string url = "about:blank";

        public event ScriptErrorEventHandler ScriptError;
        public event DocumentCompleteEventHandler DocumentComplete;

        public object ObjectForScripting { get; set; }
        public bool DownloadImages { get; set; }
        public bool DownloadScripts { get; set; }
        public bool DownloadJava { get; set; }
        public bool DownloadSounds { get; set; }
        public bool DownloadVideo { get; set; }
        public bool DownloadFrames { get; set; }
        public bool DownloadActiveX { get; set; }

        public cEXWB()
        {
            view.Multiline = true;
            view.ReadOnly = true;
            view.ScrollBars = ScrollBars.Both;
            view.Dock = DockStyle.Fill;
            Controls.Add(view);
        }

        public string LocationUrl
        {
            get { return url; }
        }

        public string DocumentSource
        {
            get { return source; }
            set { setPage(url, value); }
        }

        /// <summary>
        /// about:blank gives an empty page, an http(s) address is downloaded, anything else is read
        /// as a file path or file: address.
        /// </summary>
        public void Navigate(string address)
        {
            string text = "";
            if (address.StartsWith("http://") || address.StartsWith("https://"))
            {
                using (WebClient client = new WebClient())
                {
                    text = client.DownloadString(address);
                }
            }
            else if (!"about:blank".Equals(address))
            {
                text = File.ReadAllText(address.StartsWith("file:") ? new Uri(address).LocalPath : address);
            }
            setPage(address, text);
        }

        /// <summary>
        /// No script engine stands behind this control, so every script is answered with a
        /// ScriptError.
        /// </summary>
        public void ExecScript(string script)
        {
            if (null != ScriptError)
            {
                ScriptErrorEventArgs e = new ScriptErrorEventArgs();
                e.url = url;
                e.errorMessage = "no script engine in the browser stand-in: " + script;
                ScriptError(this, e);
            }
        }

        private void setPage(string address, string text)
        {
            url = address;
            source = text;
            view.Text = text;
            if (null != DocumentComplete)
            {
                DocumentCompleteEventArgs e = new DocumentCompleteEventArgs();
                e.url = address;
                DocumentComplete(this, e);
            }
        }
    }
}

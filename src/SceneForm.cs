using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace itask
{
    /// <summary>
    /// The window of one scene. Its units are registered in Components by unit name and shown in
    /// panelContent.
    /// </summary>
    class SceneForm : Form
    {
        private string sceneName;
        private Action action;
        private Dictionary<string, System.ComponentModel.Component> components = new Dictionary<string, System.ComponentModel.Component>();

        public SceneForm(string sceneName, Action action)
        {
            this.sceneName = sceneName;
            this.action = action;
            this.Name = sceneName;
            this.Text = sceneName;
            Panel panelContent = new Panel();
            panelContent.Name = "panelContent";
            panelContent.Dock = DockStyle.Fill;
            this.Controls.Add(panelContent);
        }

        public Action getAction()
        {
            return action;
        }

        public Dictionary<string, System.ComponentModel.Component> Components
        {
            get { return components; }
        }

        /// <summary>
        /// A window closed by a person takes its scene with it.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (CloseReason.UserClosing == e.CloseReason)
            {
                Forms.destroyScene(sceneName);
            }
        }
    }
}

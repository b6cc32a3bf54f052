/*
 * Runs a named, ordered list of actions as one task, with a store of local string values that also
 * steers the flow. Task.perform walks the list by index. Before each step it reads the "return",
 * "skip", "goto" and "goto_label" locals in that order of priority, applies the first one that is
 * set, resets it and loops again. Component supplies the name and removed flag, and ActionTypes
 * holds string constants naming kinds of action.
 */
using System;
using System.Collections.Generic;

namespace itask
{
    internal class ActionTypes
    {
        public const string THIS = "THIS";
        public const string SCENE = "SCENE";
        public const string WINDOW = "WINDOW";

        public const string DIR = "DIR";
        public const string FILE = "FILE";

        public const string GLOBAL = "GLOBAL";
        public const string APP = "APP";
        public const string UNIT = "UNIT";

        public const string SCREEN = "SCREEN";
        public const string WIFI = "WIFI";
        public const string HTTP = "HTTP";

        public const string FLOW = "FLOW";
        public const string CMD = "CMD";

        public const string MEDIA = "MEDIA";
        public const string MIDI = "MIDI";
        public const string SOUND = "SOUND";
        public const string MOUSE = "MOUSE";
        public const string MOUSE_LEFT = "MOUSE_LEFT";
        public const string MOUSE_RIGHT = "MOUSE_RIGHT";
        public const string MOUSE_MIDDLE = "MOUSE_MIDDLE";
        public const string MOUSE_WHEEL    = "MOUSE_WHEEL";
        public const string CLIP           = "CLIP";
        public const string LOG            = "LOG";
        public const string KEY            = "KEY";
        public const string IMAGE          = "IMAGE";
        public const string LOCAL          = "LOCAL";
    }

    public class Component
    {
        protected string name;
        protected bool removed;

        public string Name
        {
            set { this.name = value; }
            get { return this.name; }
        }

        public bool Removed
        {
            set { this.removed = value; }
            get { return this.removed; }
        }
    }

    internal class Task : Component
    {
        /// <summary>
        /// Values are strings, so perform parses the flow keys on every pass. Text that is not a
        /// number in "skip" or "goto", or not a boolean in "return", makes perform throw a
        /// FormatException.
        /// </summary>
        private Dictionary<string, string> local = new Dictionary<string, string>();
        private List<Action> actions = new List<Action>();
      
        /// <summary>
        /// Seeds the flow keys with neutral values; without them getLocal would return "" and the
        /// parsing in perform would throw.
        /// </summary>
        public Task()
        {
            local["skip"] = "0";
            local["goto"] = "0";
            local["goto_label"] = "";
            local["return"] = "false";
        }

        public void setLocal(string key, string value)
        {
            local[key] = value;
        }

        /// <summary>
        /// Returns "" rather than throwing when the key was never set.
        /// </summary>
        public string getLocal(string key)
        {
            string value = "";

            if (local.ContainsKey(key))
            {
                value = local[key];
            }

            return value;
        }

        public void addAction(Action action)
        {
            actions.Add(action);
        }

        public List<Action> Actions
        {
            get { return actions; }
        }

        /// <summary>
        /// Indexes here are zero-based, while the "goto" local and the log messages count actions
        /// from 1.
        /// </summary>
        public Action getAction(int index)
        {
            return actions[index];
        }

        public void destroyAction(int index)
        {
            actions.RemoveAt(index);
        }
      
        /// <summary>
        /// Returns true unless an action fails; a "return" local ends the run early and still
        /// yields true.
        /// </summary>
        public bool perform()
        {
            bool success = true;
            int index = 0;
            // Count is read once, so the end check uses the size at the start of the run, while
            // the label search below reads the live list.
            int count = actions.Count;

            // The loop runs once more at index == count so that the flow locals set by the last
            // action act in this run too.
            while (index <= count)
            {
                // Return is reset to false before breaking, so the next perform does not stop at
                // once.
                bool ret    = bool.Parse(getLocal("return"));
                if (ret)
                {
                    Logger.Debug(typeof(Task), "task[" + this.name + "] return at action[" + index + "]");
                    setLocal("return", "false");
                    break;
                }

                // Skip moves past the next N actions. After the action at index 0 succeeds, index
                // is 1; skip "2" moves it to 3, so the actions at indexes 1 and 2 do not run.
                int skip    = int.Parse(getLocal("skip"));
                if (skip > 0)
                {
                    index += skip;

                    if (index >= count)
                    {
                        Logger.Debug(typeof(Task), "task[" + this.name + "] skip to end");
                    }
                    else
                    {
                        Logger.Debug(typeof(Task), "task[" + this.name + "] skip to action[" + (index + 1) + "]");
                    }
                    
                    setLocal("skip", "0");

                    continue;
                }

                // Goto is one-based: "3" sets index 2, the third action. Zero or a negative value
                // is ignored, and a value past the end ends the run at the bounds check.
                int go      = int.Parse(getLocal("goto"));
                if (go > 0)
                {
                    index = go - 1;

                    Logger.Debug(typeof(Task), "task[" + this.name + "] go to action[" + (index + 1) + "]");

                    setLocal("goto", "0");

                    continue;
                }

                // The first action whose Label equals the text wins. If none matches, a warning is
                // logged, the label is cleared and the action at the current index runs as usual.
                string label = getLocal("goto_label");
                if (label != null && label.Length > 0)
                {
                    int found = -1;
                    for (int j = 0, caps = this.Actions.Count; j < caps; j++)
                    {
                        if (label.Equals(this.Actions[j].Label))
                        {
                            found = j;

                            break;
                        }
                    }

                    if (found > -1)
                    {
                        index = found;

                        Logger.Debug(typeof(Task), "task[" + this.name + "] go to label[" + label + "]");

                        setLocal("goto_label", "");

                        continue;
                    }
                    else
                    {
                        Logger.Warn(typeof(Task), "action label[" + label + "] not found in task[" + this.name + "]");
                    }

                    setLocal("goto_label", "");
                }

                // Reached only when no flow local was pending, so this is the normal end of the
                // list.
                if (index >= count) break;

                Logger.Debug(typeof(Task), "task[" + this.name + "] perform action[" + (index + 1) + "]");

                // A failed action stops the task at once and perform returns false; any locals it
                // set are left as they are.
                if (actions[index].perform()) index += 1;
                else { success = false; break; }
            }

            return success;
        }
    }
}

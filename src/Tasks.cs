/*
 * Holds tasks, loaded from XML through initTask and initAction, and gives string-keyed access to
 * each task, its ordered action list and each action's positional args. Actions are addressed by
 * index through Task.getAction. Each change writes the full task back through saveOrUpdate. Its
 * update step rewrites or deletes the first matching setting/tasks/task node among all *.xml files
 * under Context.PROJECT_DIR, and when none is found a file holding only that task is created.
 * Values set with setLocal are never written to disk, and performTask hands control to
 * Task.perform.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Security;
namespace itask
{
    /// <summary>
    /// Task registry keyed by task name. It mirrors Scenes, and logs save failures as it does.
    /// </summary>
    class Tasks
    {
        private static Dictionary<String, Task> tasks = new Dictionary<String, Task>();

        public static void addTask(String name)
        {
            Task task = new Task();
            task.Name = name;
            tasks[name] = task;
            saveOrUpdate(task);
        }

        public static void addAction(String taskName, String type, String op, String label)
        {
            Task task = getTask(taskName);
            Action action = new Action();
            action.Type = type;
            action.Op = op;
            action.TaskName = taskName;
            // A null label is stored as "", the same value initAction uses when the label
            // attribute is absent.
            action.Label = (null!=label)?label:"";
            task.addAction(action);
            saveOrUpdate(task);
        }

        public static void addActionArg(String taskName, int actionIndex,String arg)
        {
            Task task = getTask(taskName);
            Action action = task.getAction(actionIndex);
            // The array is copied into one a slot longer, with the new arg placed last. For
            // example, ["a","b"] plus "c" gives ["a","b","c"].
            String[] _args = new String[action.Args.Length + 1];
            for (int index = 0, length = action.Args.Length; index < length; index++)
            {
                _args[index] = action.Args[index];
            }
            _args[_args.Length-1] = arg;
            action.Args = _args;
            saveOrUpdate(task);
        }

        public static void initAction(Task task, XmlNode root)
        {
            XmlNode actionsNode = root.SelectSingleNode("actions");
            if (null == actionsNode) return;
            XmlNodeList actionNodes = (actionsNode).SelectNodes("action");
            foreach (XmlNode actionNode in actionNodes)
            {
                Action action = new Action();
                // An action node without a type or op attribute throws NullReferenceException and
                // stops the load.
                action.Type = actionNode.Attributes["type"].Value;
                action.Op = actionNode.Attributes["op"].Value;
                XmlAttribute label = actionNode.Attributes["label"];
                if (null != label)
                {
                    action.Label = label.Value;
                }
                else
                {
                    action.Label = "";
                }
                XmlNode argsNode = actionNode.SelectSingleNode("args");
                // Without an args node, Args keeps whatever the new Action holds. Each arg text
                // passes through Util.render.
                if (null != argsNode)
                {
                    XmlNodeList argNodes = argsNode.SelectNodes("arg");
                    List<String> lsArgs = new List<String>();
                    foreach (XmlNode argNode in argNodes)
                    {
                        lsArgs.Add(Util.render(argNode.InnerText));
                    }
                    action.Args = lsArgs.ToArray();
                }
                // TaskName always comes from the enclosing task, not from the XML.
                action.TaskName = task.Name;
                task.addAction(action);
            }
        }

        public static void initTask(XmlNode root)
        {
            XmlNode tasksNode = root.SelectSingleNode("tasks");
            if (null == tasksNode) return;
            XmlNodeList taskNodes = tasksNode.SelectNodes("task");
            foreach (XmlNode taskNode in taskNodes)
            {
                String taskName = taskNode.SelectSingleNode("name").InnerText;
                Task task = new Task();
                task.Name = taskName;
                initAction(task, taskNode);
                // A later task with the same name replaces the earlier one.
                tasks[taskName] = task;
            }
        }

        public static Task getTask(String taskName)
        {
            return tasks[taskName];
        }

        public static bool performTask(String taskName)
        {
            // An unknown task name throws KeyNotFoundException from getTask.
            return getTask(taskName).perform();
        }

        public static String listTasks()
        {
            List<String> list = new List<String>();
            foreach (Task task in tasks.Values)
            {
                if (!task.Removed)
                {
                    list.Add(task.Name);
                }
            }
            // Names of tasks not flagged Removed are joined with "\n". The result is "" when there
            // are none.
            return String.Join("\n", list.ToArray());
        }

        public static String readTask(String taskName, String key)
        {
            String value = "";
            Task task = getTask(taskName);
            switch (key)
            {
                case "name":
                    value = task.Name;
                    break;
            }
            return value;
        }
        public static void writeTask(String taskName, String key, String value)
        {
            Task task = getTask(taskName);
            switch (key)
            {
                case "removed":
                    // Setting true deletes the task node from its file, but the task stays in the
                    // dictionary, hidden from listTasks. Setting false afterwards writes a fresh
                    // file, because no node is left to update. Any value other than "true" or
                    // "false" throws FormatException.
                    task.Removed = Boolean.Parse(value);
                    break;
                case "name":
                    // Renaming to the same name returns without saving anything.
                    if (taskName.Equals(value))
                    {
                        return;
                    }
                    // The node under the old name is deleted first. The save at the end then
                    // writes the task under the new name, normally as a new file.
                    task.Removed = true;
                    saveOrUpdate(task);
                    tasks.Remove(taskName);
                    task.Name = value;
                    task.Removed = false;
                    // An existing task with the new name is replaced in the dictionary.
                    tasks[value] = task;
                    break;
            }
            // Unrecognised keys still cause a full rewrite of the unchanged task.
            saveOrUpdate(task);
        }
        public static int getActionSize(String taskName)
        {
            Task task = getTask(taskName);
            // Actions removed through writeAction have already left this list, so they are not
            // counted.
            return task.Actions.Count;
        }
        public static int getActionArgSize(String taskName, int actionIndex)
        {
            Task task = getTask(taskName);
            int size = 0;
            // Any exception from getAction or from reading Args is swallowed, so a bad index gives
            // 0 instead of an error.
            try
            {
                size = task.getAction(actionIndex).Args.Length;
            }catch{}
            return size;
        }
        public static void setLocal(String taskName, String key, String value)
        {
            Task task = getTask(taskName);
            // Only memory changes here. No saveOrUpdate call follows, so the value is lost when
            // the program restarts.
            task.setLocal(key, value);
        }
        public static String getLocal(String taskName, String key)
        {
            Task task = getTask(taskName);
            return task.getLocal(key);
        }

        /// <summary>
        /// Unknown keys return "".
        /// </summary>
        public static String readAction(String taskName, int actonIndex, String key)
        {
            String value = "";
            Task task = getTask(taskName);
            Action action = task.getAction(actonIndex);
            switch (key)
            {
                case "type":
                    value = action.Type;
                    break;
                case "op":
                    value = action.Op;
                    break;
                case "label":
                    value = action.Label;
                    break;
                case "task":
                    value = action.TaskName;
                    break;
            }
            return value;
        }

        public static String readActionArg(String taskName, int actonIndex, int argIndex)
        {
            String value = "";
            Task task = getTask(taskName);
            Action action = task.getAction(actonIndex);
            String[] args = action.Args;
            // An index past the end returns "". A negative index throws IndexOutOfRangeException.
            if (argIndex < args.Length)
            {
                value = args[argIndex];
            }
            return value;
        }

        public static void writeAction(String taskName, int actionIndex, String key, String value)
        {
            Task task = getTask(taskName);
            Action action = task.getAction(actionIndex);
            switch (key)
            {
                case "removed":
                    action.Removed = Boolean.Parse(value);
                    break;
                case "type":
                    action.Type = value;
                    break;
                case "op":
                    action.Op = value;
                    break;
                case "label":
                    action.Label = (null != value) ? value : "";
                    break;
                case "task":
                    action.TaskName = value;
                    break;
            }
            // The save runs while the action is still in the list with Removed true, so update
            // leaves it out of the XML.
            saveOrUpdate(task);
            if ("removed".Equals(key) && action.Removed)
            {
                // Removing the action shifts later indexes down by one. Deleting index 1 from
                // [A,B,C] leaves C at index 1.
                task.Actions.Remove(action);
            }
        }

        public static void writeActionArg(String taskName, int actonIndex, int argIndex, String value)
        {
            Task task = getTask(taskName);
            Action action = task.getAction(actonIndex);
            // An index in range overwrites that slot. Otherwise the array grows to argIndex+1 and
            // the gaps are null, so writing "d" at 3 into ["a"] gives ["a",null,null,"d"].
            if (argIndex < action.Args.Length)
            {
                action.Args[argIndex] = value;
            }
            else
            {
                String[] args = new String[argIndex + 1];
                for (int index = 0, length = action.Args.Length; index < length; index++)
                {
                    args[index] = action.Args[index];
                }
                args[argIndex] = value;
                action.Args = args;
            }
            saveOrUpdate(task);
        }

        /// <summary>
        /// 更新配置文件
        /// </summary>
        private static bool update(Task task)
        {
            // The search covers subdirectories. A malformed file throws here, and the whole save
            // is abandoned in saveOrUpdate's catch.
            String[] files = Directory.GetFiles(Context.PROJECT_DIR, "*.xml", SearchOption.AllDirectories);
            bool exist = false;
            foreach (String pfile in files)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(pfile);
                XmlNode setting = doc.SelectSingleNode("setting");
                // A file without setting/tasks is passed over.
                XmlNode taskNodes = null == setting ? null : setting.SelectSingleNode("tasks");
                if (null == taskNodes) continue;
                XmlNodeList taskList = taskNodes.SelectNodes("task");
                foreach (XmlNode taskNode in taskList)
                {
                    String taskName = taskNode.SelectSingleNode("name").InnerText;
                    if (taskName.Equals(task.Name))
                    {
                        exist = true;
                        // The file is still saved below because exist is already set.
                        if (task.Removed)
                        {
                            taskNodes.RemoveChild(taskNode);
                            break;
                        }
                        String actionStr = "";
                        foreach (Action action in task.Actions)
                        {
                            if (action.Removed) continue;
                            String argStr = "";
                            foreach (String arg in action.Args)
                            {
                                argStr += "<arg>" + SecurityElement.Escape(arg) + "</arg>";
                            }
                            // label is always written, even when it is empty. Removed actions are
                            // skipped.
                            actionStr += "<action type=\"" + SecurityElement.Escape(action.Type) + "\" op=\"" + SecurityElement.Escape(action.Op) + "\" label=\"" + SecurityElement.Escape(action.Label) + "\"><args>" + argStr + "</args></action>";
                        }
                        // Setting InnerXml replaces every child of the task node with the rebuilt
                        // name and actions.
                        taskNode.InnerXml = "<name>" + SecurityElement.Escape(task.Name) + "</name><actions>" + actionStr + "</actions>";
                        break;
                    }
                }
                if (exist)
                {
                    doc.Save(pfile);
                    Logger.Debug(typeof(Tasks), "file ["+pfile+"] updated");
                    // Only the first file containing the task name is updated.
                    break;
                }
            }
            // A removed task counts as handled even if no node was found, so saveOrUpdate does not
            // create a file for it.
            if (task.Removed) exist = true;
            return exist;
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        private static void saveOrUpdate(Task task)
        {
            try
            {
                if (!update(task))
                {
                    String actionStr = "";
                    // Like update, this loop leaves out actions flagged Removed.
                    foreach (Action action in task.Actions)
                    {
                        if (action.Removed) continue;
                        String argStr = "";
                        foreach (String arg in action.Args)
                        {
                            argStr += "<arg>" + SecurityElement.Escape(arg) + "</arg>";
                        }
                        actionStr += "<action type=\"" + SecurityElement.Escape(action.Type) +"\" op=\"" + SecurityElement.Escape(action.Op) +"\" label=\"" + SecurityElement.Escape(action.Label) + "\"><args>" + argStr + "</args></action>";
                    }
                    // The task name is used as it is, so task "backup" is written to
                    // PROJECT_DIR/任务-backup.xml.
                    String path = Context.PROJECT_DIR + "/任务-" + task.Name + ".xml";
                    // Empty monitors, profiles and scenes sections give the new file the same
                    // setting layout that initTask and update read.
                    Files.writeFile(path, "<?xml version=\"1.0\" encoding=\"utf-8\" ?><setting><monitors></monitors><profiles></profiles><scenes></scenes><tasks><task><name>" + SecurityElement.Escape(task.Name) + "</name><actions>" + actionStr + "</actions></task></tasks></setting>", false, "UTF-8");
                    Logger.Debug(typeof(Tasks), "file ["+path+"] created");
                }
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown. Memory keeps the change while the file
                // keeps its old content.
                Logger.Error(typeof(Tasks), "task["+task.Name+"] saveOrUpdate failed", e);
            }
        }
    }
}

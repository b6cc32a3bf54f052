using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static itask.Tests.Project;

namespace itask.Tests
{
    public class SceneTests
    {
        /// <summary>
        /// Values are pasted into the XML as given, with no escaping, so they must not hold markup
        /// characters.
        /// </summary>
        private static string unit(string type, string name, string props)
        {
            return "<unit type=\"" + type + "\"><name>" + name + "</name><props>" + props + "</props></unit>";
        }

        private static string prop(string name, string value)
        {
            return "<prop name=\"" + name + "\">" + value + "</prop>";
        }

        /// <summary>
        /// Searches nested controls too, and takes the first match, so it throws when no control
        /// has the name.
        /// </summary>
        private static Control control(string scene, string name)
        {
            return (Control)Application.OpenForms[scene].Controls.Find(name, true)[0];
        }

        [Fact]
        public void SceneIsCreatedFromItsPropsAndUnits()
        {
            // A dotted unit name puts the unit inside the unit named by its prefix: box.ok goes
            // into box, and menu.file.quit goes under menu.file.
            load("", "", "<scene><name>sMain</name><props>" + prop("text", "Main") + prop("width", "300") + prop("height", "200") + prop("backColor", "#336699") + "</props><units>"
                + unit("PANEL", "box", prop("width", "200") + prop("height", "100"))
                + unit("BUTTON", "box.ok", prop("text", "OK") + prop("click", "sClick"))
                + unit("MENU", "menu", "")
                + unit("MENU_ITEM", "menu.file", prop("text", "File"))
                + unit("MENU_ITEM", "menu.file.quit", prop("text", "Quit"))
                + "</units></scene>",
                task("sCreate", "SCENE CREATE|sMain", "SCENE SHOW|sMain", "SCENE EXISTS|S_EX|sMain", "SCENE READ|S_W|sMain|width", "SCENE READ|S_TEXT|sMain|text")
                + task("sClick", "GLOBAL ADD|S_CLICKS|1"));
            Assert.True(Tasks.performTask("sCreate"));
            // Lets the message loop run so the shown form is visible before it is checked.
            pump(200);
            Assert.Equal("true", Globals.getGlobal("S_EX"));
            Assert.Equal("300", Globals.getGlobal("S_W"));
            Assert.Equal("Main", Globals.getGlobal("S_TEXT"));
            Form form = Application.OpenForms["sMain"];
            Assert.True(form.Visible);
            Button ok = (Button)control("sMain", "box.ok");
            Assert.Equal("box", ok.Parent.Name);
            MenuStrip menu = (MenuStrip)control("sMain", "menu");
            ToolStripMenuItem file = (ToolStripMenuItem)menu.Items[0];
            Assert.Equal("Quit", file.DropDownItems[0].Text);
            // Destroying a menu item also takes it out of its parent's drop-down list.
            Assert.True(run(task("sQuit", "UNIT DESTROY|sMain|menu.file.quit")));
            Assert.Empty(file.DropDownItems);

            // Reset first, so that a single GLOBAL ADD of 1 leaves exactly "1".
            Globals.setGlobal("S_CLICKS", "0");
            ok.PerformClick();
            Assert.Equal("1", Globals.getGlobal("S_CLICKS"));

            // ${S_T} is filled in when SCENE WRITE runs, and a hidden scene reads "false" for
            // visible.
            Assert.True(run(task("sWrite", "GLOBAL WRITE|S_T|Renamed", "SCENE WRITE|sMain|text|${S_T}", "SCENE HIDE|sMain", "SCENE READ|S_VIS|sMain|visible")));
            Assert.Equal("Renamed", form.Text);
            Assert.Equal("false", Globals.getGlobal("S_VIS"));
            // After destroy, both EXISTS and alive read "false" and the form is disposed.
            Assert.True(run(task("sDestroy", "SCENE DESTROY|sMain", "SCENE EXISTS|S_EX|sMain", "SCENE READ|S_ALIVE|sMain|alive")));
            Assert.Equal("false", Globals.getGlobal("S_EX"));
            Assert.Equal("false", Globals.getGlobal("S_ALIVE"));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ClosingTheWindowDestroysTheScene()
        {
            load("", "", "<scene><name>sClose</name><props></props><units></units></scene>", task("sCloseTask", "SCENE CREATE|sClose", "SCENE SHOW|sClose"));
            Assert.True(Tasks.performTask("sCloseTask"));
            pump(100);
            // Closing the window by hand, not through SCENE DESTROY, must also end the scene.
            Application.OpenForms["sClose"].Close();
            pump(100);
            Assert.Equal("false", Forms.readScene("sClose", "alive"));
        }

        [Fact]
        public void EveryUnitTypeIsCreatedWrittenAndRead()
        {
            load("", "", "<scene><name>sUnits</name><props></props><units></units></scene>", task("sUnitsTask", "SCENE CREATE|sUnits", "SCENE SHOW|sUnits"));
            Assert.True(Tasks.performTask("sUnitsTask"));
            string[] types = { "BUTTON", "CHECKBOX", "TEXTBOX", "LABEL", "LINK_LABEL", "SELECT", "BROWSER", "MENU", "PANEL", "GROUP", "PICTURE", "PROGRESS", "LIST", "RADIO" };
            foreach (string type in types)
            {
                // The text goes through a global so that ${...} filling is checked for every unit
                // type, not only the literal value.
                Assert.True(run(task("u" + type,
                    "UNIT CREATE|sUnits|u" + type + "|" + type,
                    "GLOBAL WRITE|U_TEXT|" + type.ToLower(),
                    "UNIT WRITE|sUnits|u" + type + "|text|${U_TEXT}",
                    "UNIT READ|U_READ|sUnits|u" + type + "|text",
                    "UNIT HIDE|sUnits|u" + type,
                    "UNIT READ|U_VIS|sUnits|u" + type + "|visible")));
                Assert.Equal(type.ToLower(), Globals.getGlobal("U_READ"));
                Assert.Equal("false", Globals.getGlobal("U_VIS"));
            }
            // addItem has to come before selectedIndex 0; on an empty list there is no index 0 to
            // select.
            Assert.True(run(task("uShow", "UNIT SHOW|sUnits|uLIST", "UNIT WRITE|sUnits|uLIST|addItem|a", "UNIT WRITE|sUnits|uLIST|selectedIndex|0", "UNIT DESTROY|sUnits|uBUTTON")));
            Assert.Equal("a", ((ListBox)control("sUnits", "uLIST")).SelectedItem);
            Assert.Empty(Application.OpenForms["sUnits"].Controls.Find("uBUTTON", true));
            // A destroyed unit can be made again under its name.
            Assert.True(run(task("uAgain", "UNIT CREATE|sUnits|uBUTTON|BUTTON")));
            Assert.Single(Application.OpenForms["sUnits"].Controls.Find("uBUTTON", true));
            Forms.destroyScene("sUnits");
        }

        /// <summary>
        /// Events can't be raised from outside a control, so the protected On* method is called by
        /// reflection. This throws if the type has no such method.
        /// </summary>
        private static void raise(object c, string method, EventArgs e)
        {
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        [Fact]
        public void UnitEventsRunTheirTaskWithLocals()
        {
            load("", "", "<scene><name>sEvents</name><props></props><units>"
                + unit("TEXTBOX", "input", prop("keyDown", "eKey") + prop("keyPress", "ePress") + prop("mouseMove", "eMove") + prop("mouseEnter", "eEnter") + prop("mouseLeave", "eLeave") + prop("allowDrop", "true") + prop("dragDrop", "eDrop") + prop("dragEnter", "eDrop"))
                + unit("MENU", "menu", "") + unit("MENU_ITEM", "menu.edit", prop("text", "Edit") + prop("mouseEnter", "eMenu"))
                + "</units></scene>",
                task("eCreate", "SCENE CREATE|sEvents", "SCENE SHOW|sEvents")
                + task("eKey", "LOCAL READ|E_KEY|KeyValue", "LOCAL READ|E_SHIFT|Shift")
                + task("ePress", "LOCAL READ|E_CHAR|KeyChar")
                + task("eMove", "LOCAL READ|E_X|x")
                + task("eEnter", "GLOBAL WRITE|E_IN|in")
                + task("eLeave", "GLOBAL WRITE|E_IN|out")
                + task("eDrop", "LOCAL READ|E_FILE|file")
                + task("eMenu", "GLOBAL WRITE|E_MENU|edit"));
            Assert.True(Tasks.performTask("eCreate"));
            Control input = control("sEvents", "input");
            // Keys.A gives KeyValue 65; Shift is a bool, so it reads back as "False".
            raise(input, "OnKeyDown", new KeyEventArgs(Keys.A));
            raise(input, "OnKeyPress", new KeyPressEventArgs('q'));
            // The arguments are button, clicks, x = 7, y = 3 and delta; only x is read back.
            raise(input, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 7, 3, 0));
            raise(input, "OnMouseEnter", EventArgs.Empty);
            // Checked at once, because the leave event below overwrites E_IN with "out".
            Assert.Equal("in", Globals.getGlobal("E_IN"));
            raise(input, "OnMouseLeave", EventArgs.Empty);
            // For a FileDrop, the file local holds the dropped path.
            DataObject data = new DataObject(DataFormats.FileDrop, new string[] { "/tmp/dropped.txt" });
            raise(input, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
            Assert.Equal("65", Globals.getGlobal("E_KEY"));
            Assert.Equal("False", Globals.getGlobal("E_SHIFT"));
            Assert.Equal("q", Globals.getGlobal("E_CHAR"));
            Assert.Equal("7", Globals.getGlobal("E_X"));
            Assert.Equal("out", Globals.getGlobal("E_IN"));
            Assert.Equal("/tmp/dropped.txt", Globals.getGlobal("E_FILE"));
            // Text that is dragged in is no file: the task runs with an empty one.
            raise(input, "OnDragEnter", new DragEventArgs(new DataObject(DataFormats.Text, "hi"), 0, 0, 0, DragDropEffects.Link, DragDropEffects.None));
            Assert.Equal("", Globals.getGlobal("E_FILE"));
            // Menu items are ToolStripItems, not Controls, yet their events still reach the task.
            raise(((MenuStrip)control("sEvents", "menu")).Items[0], "OnMouseEnter", EventArgs.Empty);
            Assert.Equal("edit", Globals.getGlobal("E_MENU"));
            Forms.destroyScene("sEvents");
        }

        [Fact]
        public void BrowserShowsItsPageAndTakesInjections()
        {
            string page = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(page, "<html><head></head><body>hi</body></html>");
            string css = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(css, "p{}");
            load("", "", "<scene><name>sWeb</name><props></props><units>" + unit("BROWSER", "web", prop("url", page)) + "</units></scene>",
                task("wCreate", "SCENE CREATE|sWeb", "SCENE SHOW|sWeb",
                    "UNIT WRITE|sWeb|web|injectScriptBySource|var a = 1;",
                    "UNIT WRITE|sWeb|web|injectStyleByLocal|" + css,
                    "UNIT WRITE|sWeb|web|injectScriptByUrl|http://127.0.0.1/x.js",
                    "UNIT WRITE|sWeb|web|execScript|a++"));
            Assert.True(Tasks.performTask("wCreate"));
            csExWB.cEXWB web = (csExWB.cEXWB)Application.OpenForms["sWeb"].Controls.Find("web", true)[0];
            // Injections go into head in the order they were written. execScript leaves the source
            // unchanged.
            Assert.Equal("<html><head><script type=\"text/javascript\">var a = 1;</script><style type=\"text/css\">p{}</style><script type=\"text/javascript\" src=\"http://127.0.0.1/x.js\"></script></head><body>hi</body></html>", web.DocumentSource);
            Assert.True(run(task("wSource", "UNIT WRITE|sWeb|web|source|\\u003cb>x\\u003c/b>")));
            Assert.Equal("<b>x</b>", web.DocumentSource);
            Forms.destroyScene("sWeb");
        }
    }
}

/*
 * Keeps one window per scene name and drives it through string names and values: createScene
 * builds a SceneForm from the Scene that Scenes returns, then applies writeScene, createUnit and
 * writeUnit for its properties and units. Units are registered in the form's Components by name,
 * and a dotted name nests a unit inside the unit named by the part before the last dot. Event
 * properties store a task name in the Tag dictionary of the form or unit, and a shared handler
 * reads it back when the event fires and runs that task. Reads return strings, with "" for an
 * unknown scene, unit or property.
 */
using csExWB;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace itask
{
    /// <summary>
    /// Holds only static members: every method works on the shared forms registry, so a scene
    /// window stays reachable by name until destroyScene disposes and unregisters it.
    /// </summary>
    class Forms
    {
        /// <summary>
        /// Maps each scene name to its window, with case-sensitive keys. An entry exists from
        /// createScene until destroyScene, and most methods check it through containsScene before
        /// touching a window.
        /// </summary>
        private static Dictionary<string, SceneForm> forms = new Dictionary<string, SceneForm>();

        /// <summary>
        /// Rebuilds a scene window from its definition: the window is registered first, then scene
        /// properties are written, then each unit is created and given its properties. The action
        /// is handed to the SceneForm, and browser units later fetch it through form.getAction()
        /// for their ScriptEngine.
        /// </summary>
        public static void createScene(Action action, String sceneName)
        {
            // Any window already open under this name is disposed and unregistered first, so
            // calling createScene twice replaces the window instead of leaving the old one alive
            // beside the new one.
            destroyScene(sceneName);
            // Scenes.getScene supplies the definition; its Props and Units drive every step below.
            Scene scene = Scenes.getScene(sceneName);
            SceneForm form = new SceneForm(sceneName, action);
            // The form's Tag dictionary maps scene event names such as "dragDrop" or "mouseMove"
            // to task names; writeScene fills it and the shared handlers cast Tag to this type, so
            // it must exist before any property is written.
            form.Tag = new Dictionary<String, String>();
            // Registration comes before the writes below because writeScene, createUnit and
            // writeUnit all find the window through this map and silently do nothing for an
            // unregistered name.
            forms[sceneName] = form;
            // Scene properties are applied before any unit exists, so a "width" or "height" here
            // sizes the window from panelContent alone.
            foreach (String propName in scene.Props.Keys)
            {
                writeScene(sceneName, propName, scene.Props[propName]);
            }
            // Units are created in the order the collection yields them. A dotted unit such as
            // "menu.file" is attached only if "menu" was already created; otherwise it is
            // registered but stays outside any container.
            foreach (Unit unit in scene.Units.Values)
            {
                createUnit(sceneName, unit.Name, unit.Type);
                // Each unit's properties are written right after it is created, so a parent's
                // layout and event properties are set before its children are added.
                foreach (String propName in unit.Props.Keys)
                {
                    writeUnit(sceneName, unit.Name, propName, unit.Props[propName]);
                }
            }
            Logger.Debug(typeof(Forms), "scene[" + sceneName + "] created");
        }

        /// <summary>
        /// Removes one unit, by exact name, from the window and from the registry; an unknown scene
        /// is ignored. Units registered under longer dotted names are not looked up here.
        /// </summary>
        public static void destroyUnit(String sceneName, String unitName)
        {
            if (!containsScene(sceneName)) return;
            SceneForm form = forms[sceneName];
            // Find with searchAllChildren set to true walks nested panels, groups and other
            // containers, so a unit inside another unit is found wherever it sits.
            Control[] cs = form.Controls.Find(unitName, true);
            foreach (Control c in cs)
            {
                // Find matches keys without regard to letter case, so a control whose name differs
                // only in case could be returned; only exact, case-sensitive matches are removed.
                if (!unitName.Equals(c.Name)) continue;
                // The control is detached from the parent that holds it, panelContent or another
                // unit.
                c.Parent.Controls.Remove(c);
            }
            // A menu item is taken off the menu or menu item that holds it.
            if (form.Components.ContainsKey(unitName) && form.Components[unitName] is ToolStripItem)
            {
                ToolStripItem ti = (ToolStripItem)form.Components[unitName];
                // An item that was never attached, such as a menu item without a dotted name, has
                // no Owner and is only dropped from the registry.
                if (null != ti.Owner) ti.Owner.Items.Remove(ti);
            }
            // The unit leaves form.Components too, so the name can be created again.
            form.Components.Remove(unitName);
        }

        /// <summary>
        /// Disposing the form also disposes the controls it contains, and the scene name is then
        /// free for createScene to use again.
        /// </summary>
        public static void destroyScene(String sceneName)
        {
            if (!containsScene(sceneName)) return;
            SceneForm form = forms[sceneName];
            form.Dispose();
            // Unregistering after Dispose makes every later write or read for this name return
            // early.
            forms.Remove(sceneName);
            Logger.Debug(typeof(Forms), "scene[" + sceneName + "] destroyed");
        }

        /// <summary>
        /// Open here means registered; whether the window is visible is not checked.
        /// </summary>
        public static bool containsScene(String sceneName)
        {
            return forms.ContainsKey(sceneName);
        }

        /// <summary>
        /// Attaches a newly created unit to its container and registers it under its Name, which
        /// must be set beforehand. Controls without a dot go into panelContent; dotted names go
        /// under the registered unit named by the text before the last dot. Menu items attach only
        /// under a MenuStrip or another menu item.
        /// </summary>
        private static void addControl(SceneForm form, System.ComponentModel.Component u)
        {
            // Every SceneForm is expected to contain a control keyed "panelContent"; top-level
            // units live in it, and the scene's width, height and backColor work through it as
            // well.
            Control panelContent = form.Controls["panelContent"];
            if (u is Control)
            {
                Control c = (Control)u;
                String name = c.Name;
                // Registration happens before the parent lookup, so a unit whose parent is missing
                // or cannot hold it is still writable and readable by name even though it is not
                // shown.
                form.Components.Add(name, u);
                if (!name.Contains("."))
                {
                    panelContent.Controls.Add(c);
                }
                else
                {
                    // The parent is everything before the last dot: "main.box.ok" gives
                    // "main.box", so nesting can go several levels deep as long as each level was
                    // created first.
                    String parentName = name.Substring(0, name.LastIndexOf("."));
                    // A parent that is not registered leaves the control unattached; a parent that
                    // is a menu item is skipped too, since only Control parents can hold controls.
                    if (form.Components.ContainsKey(parentName))
                    {
                        System.ComponentModel.Component parentComponent = form.Components[parentName];
                        if (parentComponent is Control)
                        {
                            Control parentControl = (Control)parentComponent;
                            parentControl.Controls.Add(c);
                        }
                    }
                }
            }
            else if (u is ToolStripMenuItem)
            {
                // Menu items are not controls, so they take their own path: the item is
                // registered, and attached only when its name is dotted and the parent is a
                // MenuStrip, as a top-level entry, or a menu item, as a dropdown entry.
                ToolStripMenuItem tsmi = (ToolStripMenuItem)u;
                String name = tsmi.Name;
                form.Components.Add(name, u);
                // An undotted menu item has no container to go to and remains registered but not
                // shown.
                if (name.Contains("."))
                {
                    String parentName = name.Substring(0, name.LastIndexOf("."));
                    if (form.Components.ContainsKey(parentName))
                    {
                        System.ComponentModel.Component parentComponent = form.Components[parentName];
                        // Example: "bar" created as MENU, then "bar.file" and "bar.file.open" as
                        // MENU_ITEM, give a File entry on the strip with Open in its dropdown.
                        if (parentComponent is MenuStrip)
                        {
                            MenuStrip parentMenu = (MenuStrip)parentComponent;
                            parentMenu.Items.Add(tsmi);
                        }
                        else if (parentComponent is ToolStripMenuItem)
                        {
                            ToolStripMenuItem parentTsmi = (ToolStripMenuItem)parentComponent;
                            parentTsmi.DropDownItems.Add(tsmi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one unit of the named type, names it, gives it an empty Tag dictionary and
        /// attaches it through addControl. Nothing happens when the scene is not registered or the
        /// type string is unknown; type names are matched case-sensitively, so "button" creates
        /// nothing.
        /// </summary>
        public static void createUnit(String sceneName, String unitName, String unitType)
        {
            if (!containsScene(sceneName)) return;
            SceneForm form = forms[sceneName];
            // unit instance
            Control c = null;
            cEXWB eb = null;
            ToolStripItem ti = null;
            switch (unitType)
            {
                case "BUTTON":
                    c = new Button();
                    break;
                case "CHECKBOX":
                    c = new CheckBox();
                    break;
                case "TEXTBOX":
                    c = new TextBox();
                    break;
                case "LABEL":
                    c = new Label();
                    break;
                case "LINK_LABEL":
                    c = new LinkLabel();
                    break;
                case "RADIO":
                    c = new RadioButton();
                    break;
                case "SELECT":
                    c = new ComboBox();
                    break;
                // A MenuStrip is itself a Control, so it is placed like any other control and can
                // then parent MENU_ITEM units.
                case "MENU":
                    c = new MenuStrip();
                    break;
                case "MENU_ITEM":
                    // MENU_ITEM is the only type that is not a Control; it takes the ti path below
                    // and needs a dotted name to appear.
                    ti = new ToolStripMenuItem();
                    break;
                case "PANEL":
                    c = new Panel();
                    break;
                case "PICTURE":
                    c = new PictureBox();
                    break;
                case "PROGRESS":
                    c = new ProgressBar();
                    break;
                case "LIST":
                    c = new ListBox();
                    break;
                case "GROUP":
                    c = new GroupBox();
                    break;
                // A browser unit gets its own ScriptEngine bound to this browser, the scene's
                // action and the scene name. The engine handles script errors and document
                // completion, and is stored as ObjectForScripting so writeUnit can retrieve it
                // later for running and injecting scripts.
                case "BROWSER":
                    eb = new cEXWB();
                    ScriptEngine se = new ScriptEngine(eb, form.getAction(), sceneName);
                    // writeUnit casts ObjectForScripting back to ScriptEngine, so this must remain
                    // the object assigned here.
                    eb.ObjectForScripting = se;
                    eb.ScriptError += new ScriptErrorEventHandler(se.onScriptError);
                    eb.DocumentComplete += new DocumentCompleteEventHandler(se.onComplete);
                    // Starting download settings: images and scripts on, and the other three
                    // switches set here off; the "download..." unit properties change them
                    // afterwards.
                    eb.DownloadImages = true;
                    eb.DownloadJava = false;
                    eb.DownloadScripts = true;
                    eb.DownloadSounds = false;
                    eb.DownloadVideo = false;
                    break;
                default:
                    break;
            }
            // At most one of c, eb and ti is set by the switch; when none is, the type was unknown
            // and no unit is registered.
            if (null != c)
            {
                // The name must be set before addControl, which registers and nests the unit by
                // its Name.
                c.Name = unitName;
                // Event properties store their task names in this dictionary, and the shared event
                // handlers cast Tag to this type, so every unit needs one.
                c.Tag = new Dictionary<String, String>();
                addControl(form, c);
            }
            else if (null != eb)
            {
                eb.Name = unitName;
                eb.Tag = new Dictionary<String, String>();
                addControl(form, eb);
            }
            else if (null != ti)
            {
                ti.Name = unitName;
                ti.Tag = new Dictionary<String, String>();
                addControl(form, ti);
            }
        }

        /// <summary>
        /// Sets one property of one unit from a string. Unknown scenes, units and property names
        /// are ignored, and a property that does not fit the unit's type, such as "sizeMode" on a
        /// button, does nothing. Values are parsed on the spot, so a malformed number or boolean
        /// throws FormatException from int.Parse, float.Parse or bool.Parse.
        /// </summary>
        public static void writeUnit(String sceneName, String unitName, String propName, String value)
        {
            if (!containsScene(sceneName)) return;
            SceneForm form = forms[sceneName];
            // A unit that was never created, or was removed by destroyUnit, is skipped without
            // error.
            if (!form.Components.ContainsKey(unitName)) return;
            System.ComponentModel.Component u = form.Components[unitName];
            if (u is Control)
            {
                // Control
                Control c = (Control)u;
                // cEXWB
                cEXWB eb = null;
                ScriptEngine se = null;
                // eb and se stay null unless the unit is a browser; the browser cases further down
                // use them without a check, so those properties are meant only for BROWSER units.
                if (c is cEXWB)
                {
                    eb = (cEXWB)c;
                    se = (ScriptEngine)eb.ObjectForScripting;
                }
                // Tag property
                Dictionary<string, string> ts = (Dictionary<String, String>)c.Tag;
                switch (propName)
                {
                    case "width":
                        // Width, height, left and top are whole pixels relative to the unit's
                        // container; text such as "12.5" throws.
                        c.Width = int.Parse(value);
                        break;
                    case "height":
                        c.Height = int.Parse(value);
                        break;
                    case "left":
                        c.Left = int.Parse(value);
                        break;
                    case "top":
                        c.Top = int.Parse(value);
                        break;
                    case "text":
                        c.Text = value;
                        break;
                    case "visible":
                        // bool.Parse accepts "true" or "false" in any letter case, with
                        // surrounding spaces; other text such as "1" or "yes" throws.
                        c.Visible = bool.Parse(value);
                        break;
                    case "focus":
                        // The value is ignored; writing "focus" moves input focus to the unit, and
                        // readUnit's "focus" reports whether it has it.
                        c.Focus();
                        break;
                    case "fontFamily":
                        // A new Font replaces the old one with the new family and the current
                        // size; style such as bold is not carried over.
                        c.Font = new Font(value, c.Font.Size);
                        break;
                    case "fontSize":
                        // Example: a 9pt font written with fontSize "12" becomes the same family
                        // at 12pt. float.Parse follows the current culture, so the decimal
                        // separator depends on it.
                        c.Font = new Font(c.Font.Name, float.Parse(value));
                        break;
                    case "backColor":
                        // The color text is converted by Util.color; readUnit returns colors in
                        // HTML form through ColorTranslator.
                        c.BackColor = Util.color(value);
                        break;
                    case "foreColor":
                        c.ForeColor = Util.color(value);
                        break;
                    case "tabIndex":
                        c.TabIndex = int.Parse(value);
                        break;
                    // textAlign applies to Label and to LinkLabel, which derives from Label; other
                    // controls ignore it, and an unknown alignment name leaves the current one.
                    case "textAlign":
                        // Label
                        if (c is Label)
                        {
                            Label l = (Label)c;
                            switch (value)
                            {
                                case "BottomCenter":
                                    l.TextAlign = ContentAlignment.BottomCenter;
                                    break;
                                case "BottomLeft":
                                    l.TextAlign = ContentAlignment.BottomLeft;
                                    break;
                                case "BottomRight":
                                    l.TextAlign = ContentAlignment.BottomRight;
                                    break;
                                case "MiddleCenter":
                                    l.TextAlign = ContentAlignment.MiddleCenter;
                                    break;
                                case "MiddleLeft":
                                    l.TextAlign = ContentAlignment.MiddleLeft;
                                    break;
                                case "MiddleRight":
                                    l.TextAlign = ContentAlignment.MiddleRight;
                                    break;
                                case "TopCenter":
                                    l.TextAlign = ContentAlignment.TopCenter;
                                    break;
                                case "TopLeft":
                                    l.TextAlign = ContentAlignment.TopLeft;
                                    break;
                                case "TopRight":
                                    l.TextAlign = ContentAlignment.TopRight;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // Link properties apply only to LINK_LABEL units; each enum value is matched
                    // by its exact name, and unmatched names change nothing.
                    case "linkBehavior":
                        if (c is LinkLabel)
                        {
                            LinkLabel l = (LinkLabel)c;
                            switch (value)
                            {
                                case "SystemDefault":
                                    l.LinkBehavior = LinkBehavior.SystemDefault;
                                    break;
                                case "AlwaysUnderline":
                                    l.LinkBehavior = LinkBehavior.AlwaysUnderline;
                                    break;
                                case "HoverUnderline":
                                    l.LinkBehavior = LinkBehavior.HoverUnderline;
                                    break;
                                case "NeverUnderline":
                                    l.LinkBehavior = LinkBehavior.NeverUnderline;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case "linkColor":
                        if (c is LinkLabel)
                        {
                            LinkLabel l = (LinkLabel)c;
                            l.LinkColor = Util.color(value);
                        }
                        break;
                    case "visitedLinkColor":
                        if (c is LinkLabel)
                        {
                            LinkLabel l = (LinkLabel)c;
                            l.VisitedLinkColor = Util.color(value);
                        }
                        break;
                    case "linkVisited":
                        if (c is LinkLabel)
                        {
                            LinkLabel l = (LinkLabel)c;
                            l.LinkVisited = bool.Parse(value);
                        }
                        break;
                    case "linkAreaStart":
                        if (c is LinkLabel)
                        {
                            LinkLabel l = (LinkLabel)c;
                            // LinkArea is rebuilt with the new start and the old length: an area
                            // (0, 10) written with linkAreaStart "3" becomes (3, 10).
                            l.LinkArea = new LinkArea(int.Parse(value), l.LinkArea.Length);
                        }
                        break;
                    case "linkAreaLength":
                        if (c is LinkLabel)
                        {
                            LinkLabel l = (LinkLabel)c;
                            // The start is kept here: (3, 10) written with linkAreaLength "4"
                            // becomes (3, 4), so start and length can be written in either order.
                            l.LinkArea = new LinkArea(l.LinkArea.Start, int.Parse(value));
                        }
                        break;
                    case "threeState":
                        if (c is CheckBox)
                        {
                            CheckBox b = (CheckBox)c;
                            // threeState is a CheckBox property only, so a RADIO unit ignores it.
                            b.ThreeState = bool.Parse(value);
                        }
                        break;
                    // checked is shared by CHECKBOX and RADIO units; two separate casts are needed
                    // because the types do not share one Checked property.
                    case "checked":
                        if (c is CheckBox)
                        {
                            CheckBox b = (CheckBox)c;
                            b.Checked = bool.Parse(value);
                        }
                        else if (c is RadioButton)
                        {
                            RadioButton b = (RadioButton)c;
                            b.Checked = bool.Parse(value);
                        }
                        break;
                    case "checkState":
                        // checkState takes the enum name, including "Indeterminate", which the
                        // two-valued checked property cannot express.
                        if (c is CheckBox)
                        {
                            CheckBox b = (CheckBox)c;
                            switch (value)
                            {
                                case "Checked":
                                    b.CheckState = CheckState.Checked;
                                    break;
                                case "Indeterminate":
                                    b.CheckState = CheckState.Indeterminate;
                                    break;
                                case "Unchecked":
                                    b.CheckState = CheckState.Unchecked;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // CheckBox and RadioButton each have their own CheckAlign, so the same table
                    // of names is applied to whichever of the two the unit is.
                    case "checkAlign":
                        if (c is CheckBox)
                        {
                            CheckBox b = (CheckBox)c;
                            switch (value)
                            {
                                case "BottomCenter":
                                    b.CheckAlign = ContentAlignment.BottomCenter;
                                    break;
                                case "BottomLeft":
                                    b.CheckAlign = ContentAlignment.BottomLeft;
                                    break;
                                case "BottomRight":
                                    b.CheckAlign = ContentAlignment.BottomRight;
                                    break;
                                case "MiddleCenter":
                                    b.CheckAlign = ContentAlignment.MiddleCenter;
                                    break;
                                case "MiddleLeft":
                                    b.CheckAlign = ContentAlignment.MiddleLeft;
                                    break;
                                case "MiddleRight":
                                    b.CheckAlign = ContentAlignment.MiddleRight;
                                    break;
                                case "TopCenter":
                                    b.CheckAlign = ContentAlignment.TopCenter;
                                    break;
                                case "TopLeft":
                                    b.CheckAlign = ContentAlignment.TopLeft;
                                    break;
                                case "TopRight":
                                    b.CheckAlign = ContentAlignment.TopRight;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (c is RadioButton)
                        {
                            RadioButton b = (RadioButton)c;
                            switch (value)
                            {
                                case "BottomCenter":
                                    b.CheckAlign = ContentAlignment.BottomCenter;
                                    break;
                                case "BottomLeft":
                                    b.CheckAlign = ContentAlignment.BottomLeft;
                                    break;
                                case "BottomRight":
                                    b.CheckAlign = ContentAlignment.BottomRight;
                                    break;
                                case "MiddleCenter":
                                    b.CheckAlign = ContentAlignment.MiddleCenter;
                                    break;
                                case "MiddleLeft":
                                    b.CheckAlign = ContentAlignment.MiddleLeft;
                                    break;
                                case "MiddleRight":
                                    b.CheckAlign = ContentAlignment.MiddleRight;
                                    break;
                                case "TopCenter":
                                    b.CheckAlign = ContentAlignment.TopCenter;
                                    break;
                                case "TopLeft":
                                    b.CheckAlign = ContentAlignment.TopLeft;
                                    break;
                                case "TopRight":
                                    b.CheckAlign = ContentAlignment.TopRight;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // sizeMode decides how a PICTURE unit fits its image, by exact enum name;
                    // unmatched names change nothing.
                    case "sizeMode":
                        if (c is PictureBox)
                        {
                            PictureBox p = (PictureBox)c;
                            switch (value)
                            {
                                case "Normal":
                                    p.SizeMode = PictureBoxSizeMode.Normal;
                                    break;
                                case "AutoSize":
                                    p.SizeMode = PictureBoxSizeMode.AutoSize;
                                    break;
                                case "CenterImage":
                                    p.SizeMode = PictureBoxSizeMode.CenterImage;
                                    break;
                                case "StretchImage":
                                    p.SizeMode = PictureBoxSizeMode.StretchImage;
                                    break;
                                case "Zoom":
                                    p.SizeMode = PictureBoxSizeMode.Zoom;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case "imageLocation":
                        if (c is PictureBox)
                        {
                            PictureBox p = (PictureBox)c;
                            // imageLocation hands a path or address to the PictureBox, which loads
                            // the image itself.
                            p.ImageLocation = value;
                        }
                        break;
                    case "image":
                        if (c is PictureBox)
                        {
                            PictureBox p = (PictureBox)c;
                            // image instead takes the picture as base64 text, decoded by
                            // Images.base64ToImage; readUnit's "image" returns PNG base64 through
                            // Images.ImageToBase64.
                            p.Image = Images.base64ToImage(value);
                        }
                        break;
                    // step, minimum and maximum apply only to PROGRESS units and are parsed as
                    // whole numbers.
                    case "step":
                        if (c is ProgressBar)
                        {
                            ProgressBar p = (ProgressBar)c;
                            p.Step = int.Parse(value);
                        }
                        break;
                    case "minimum":
                        if (c is ProgressBar)
                        {
                            ProgressBar p = (ProgressBar)c;
                            p.Minimum = int.Parse(value);
                        }
                        break;
                    case "maximum":
                        if (c is ProgressBar)
                        {
                            ProgressBar p = (ProgressBar)c;
                            p.Maximum = int.Parse(value);
                        }
                        break;
                    // addItem appends to a SELECT or LIST unit. Text with newlines is split into
                    // several items and empty pieces are dropped: "a\n\nb\n" adds "a" and "b".
                    // Text without a newline is added whole, even when empty. A "\r\n" separator
                    // leaves "\r" on the earlier pieces.
                    case "addItem":
                        if (c is ComboBox)
                        {
                            ComboBox l = (ComboBox)c;
                            if (value.Contains("\n"))
                            {
                                String[] itemArray = value.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                                if (itemArray.Length > 0)
                                    l.Items.AddRange(itemArray);
                            }
                            else
                            {
                                l.Items.Add(value);
                            }
                        }
                        else if (c is ListBox)
                        {
                            ListBox l = (ListBox)c;
                            if (value.Contains("\n"))
                            {
                                String[] itemArray = value.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                                if (itemArray.Length > 0)
                                    l.Items.AddRange(itemArray);
                            }
                            else
                            {
                                l.Items.Add(value);
                            }
                        }
                        break;
                    // removeItem removes the first item equal to the text; text that matches no
                    // item changes nothing. Unlike addItem, the value is not split on newlines.
                    case "removeItem":
                        if (c is ComboBox)
                        {
                            ComboBox l = (ComboBox)c;
                            l.Items.Remove(value);
                        }
                        else if (c is ListBox)
                        {
                            ListBox l = (ListBox)c;
                            l.Items.Remove(value);
                        }
                        break;
                    // clearItem ignores the value and empties the list.
                    case "clearItem":
                        if (c is ComboBox)
                        {
                            ComboBox l = (ComboBox)c;
                            l.Items.Clear();
                        }
                        else if (c is ListBox)
                        {
                            ListBox l = (ListBox)c;
                            l.Items.Clear();
                        }
                        break;
                    // selectionMode decides how many LIST items can be selected at once; with
                    // "None", a later selectedIndex write throws.
                    case "selectionMode":
                        if (c is ListBox)
                        {
                            ListBox l = (ListBox)c;
                            switch (value)
                            {
                                case "MultiExtended":
                                    l.SelectionMode = SelectionMode.MultiExtended;
                                    break;
                                case "MultiSimple":
                                    l.SelectionMode = SelectionMode.MultiSimple;
                                    break;
                                case "One":
                                    l.SelectionMode = SelectionMode.One;
                                    break;
                                case "None":
                                    l.SelectionMode = SelectionMode.None;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // For a SELECT unit the value is a single index; "-1" clears the selection and
                    // an index past the last item throws.
                    case "selectedIndex":
                        if (c is ComboBox)
                        {
                            ComboBox l = (ComboBox)c;
                            l.SelectedIndex = int.Parse(value);
                        }
                        else if (c is ListBox)
                        {
                            ListBox l = (ListBox)c;
                            // A LIST unit accepts several newline-separated indexes, each added to
                            // the selection without clearing earlier ones: "0\n2" selects items 0
                            // and 2 when the selection mode allows several.
                            if (value.Contains("\n"))
                            {
                                String[] indexArray = value.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                                int size = indexArray.Length;
                                if (size > 0)
                                {
                                    for (int i = 0; i < size; i++)
                                    {
                                        l.SetSelected(int.Parse(indexArray[i]), true);
                                    }
                                }
                            }
                            else
                            {
                                l.SelectedIndex = int.Parse(value);
                            }
                        }
                        break;
                    // borderStyle applies to TEXTBOX and LIST units alike; other types ignore it.
                    case "borderStyle":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            switch (value)
                            {
                                case "FixedSingle":
                                    t.BorderStyle = BorderStyle.FixedSingle;
                                    break;
                                case "Fixed3D":
                                    t.BorderStyle = BorderStyle.Fixed3D;
                                    break;
                                case "None":
                                    t.BorderStyle = BorderStyle.None;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (c is ListBox)
                        {
                            ListBox l = (ListBox)c;
                            switch (value)
                            {
                                case "FixedSingle":
                                    l.BorderStyle = BorderStyle.FixedSingle;
                                    break;
                                case "Fixed3D":
                                    l.BorderStyle = BorderStyle.Fixed3D;
                                    break;
                                case "None":
                                    l.BorderStyle = BorderStyle.None;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // multiline and readOnly apply only to TEXTBOX units.
                    case "multiline":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            t.Multiline = bool.Parse(value);
                        }
                        break;
                    case "readOnly":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            t.ReadOnly = bool.Parse(value);
                        }
                        break;
                    case "scrollBars":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            switch (value)
                            {
                                case "Both":
                                    t.ScrollBars = ScrollBars.Both;
                                    break;
                                case "Horizontal":
                                    t.ScrollBars = ScrollBars.Horizontal;
                                    break;
                                case "None":
                                    t.ScrollBars = ScrollBars.None;
                                    break;
                                case "Vertical":
                                    t.ScrollBars = ScrollBars.Vertical;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // Autocomplete takes two settings: autoCompleteMode decides how suggestions
                    // appear and autoCompleteSource where they come from; with "CustomSource", the
                    // list built by the add, remove and clear cases below is used.
                    case "autoCompleteMode":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            switch (value)
                            {
                                case "Append":
                                    t.AutoCompleteMode = AutoCompleteMode.Append;
                                    break;
                                case "None":
                                    t.AutoCompleteMode = AutoCompleteMode.None;
                                    break;
                                case "Suggest":
                                    t.AutoCompleteMode = AutoCompleteMode.Suggest;
                                    break;
                                case "SuggestAppend":
                                    t.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // Entries are split on newlines as in addItem, with empty pieces dropped; the
                    // removal case takes the text whole.
                    case "addAutoCompleteCustomSource":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            if (value.Contains("\n"))
                            {
                                String[] itemArray = value.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                                if (itemArray.Length > 0)
                                    t.AutoCompleteCustomSource.AddRange(itemArray);
                            }
                            else
                            {
                                t.AutoCompleteCustomSource.Add(value);
                            }
                        }
                        break;
                    case "removeAutoCompleteCustomSource":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            t.AutoCompleteCustomSource.Remove(value);
                        }
                        break;
                    case "clearAutoCompleteCustomSource":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            t.AutoCompleteCustomSource.Clear();
                        }
                        break;
                    case "autoCompleteSource":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            switch (value)
                            {
                                case "AllSystemSources":
                                    t.AutoCompleteSource = AutoCompleteSource.AllSystemSources;
                                    break;
                                case "AllUrl":
                                    t.AutoCompleteSource = AutoCompleteSource.AllUrl;
                                    break;
                                case "CustomSource":
                                    t.AutoCompleteSource = AutoCompleteSource.CustomSource;
                                    break;
                                case "FileSystem":
                                    t.AutoCompleteSource = AutoCompleteSource.FileSystem;
                                    break;
                                case "FileSystemDirectories":
                                    t.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
                                    break;
                                case "HistoryList":
                                    t.AutoCompleteSource = AutoCompleteSource.HistoryList;
                                    break;
                                case "ListItems":
                                    t.AutoCompleteSource = AutoCompleteSource.ListItems;
                                    break;
                                case "None":
                                    t.AutoCompleteSource = AutoCompleteSource.None;
                                    break;
                                case "RecentlyUsedList":
                                    t.AutoCompleteSource = AutoCompleteSource.RecentlyUsedList;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // dock is set on the Control base, so it applies to every control type; the
                    // value is one DockStyle name.
                    case "dock":
                        switch (value)
                        {
                            case "Bottom":
                                c.Dock = DockStyle.Bottom;
                                break;
                            case "Fill":
                                c.Dock = DockStyle.Fill;
                                break;
                            case "Left":
                                c.Dock = DockStyle.Left;
                                break;
                            case "None":
                                c.Dock = DockStyle.None;
                                break;
                            case "Right":
                                c.Dock = DockStyle.Right;
                                break;
                            case "Top":
                                c.Dock = DockStyle.Top;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Each case sets one edge only, so a combined anchor such as "Top, Left"
                    // matches nothing and leaves the anchor unchanged.
                    case "anchor":
                        switch (value)
                        {
                            case "Bottom":
                                c.Anchor = AnchorStyles.Bottom;
                                break;
                            case "Left":
                                c.Anchor = AnchorStyles.Left;
                                break;
                            case "None":
                                c.Anchor = AnchorStyles.None;
                                break;
                            case "Right":
                                c.Anchor = AnchorStyles.Right;
                                break;
                            case "Top":
                                c.Anchor = AnchorStyles.Top;
                                break;
                            default:
                                break;
                        }
                        break;
                    // margin sets all four sides; each side case rebuilds the Padding with the
                    // other three kept. Example: margin "5" then marginLeft "10" gives left 10 and
                    // 5 on the rest, after which readUnit's "margin" returns -1 because the sides
                    // differ.
                    case "margin":
                        c.Margin = new Padding(int.Parse(value));
                        break;
                    case "marginLeft":
                        c.Margin = new Padding(int.Parse(value), c.Margin.Top, c.Margin.Right, c.Margin.Bottom);
                        break;
                    case "marginTop":
                        c.Margin = new Padding(c.Margin.Left, int.Parse(value), c.Margin.Right, c.Margin.Bottom);
                        break;
                    case "marginRight":
                        c.Margin = new Padding(c.Margin.Left, c.Margin.Top, int.Parse(value), c.Margin.Bottom);
                        break;
                    case "marginBottom":
                        c.Margin = new Padding(c.Margin.Left, c.Margin.Top, c.Margin.Right, int.Parse(value));
                        break;
                    // padding follows the same pattern as margin, on the space inside the control.
                    case "padding":
                        c.Padding = new Padding(int.Parse(value));
                        break;
                    case "paddingLeft":
                        c.Padding = new Padding(int.Parse(value), c.Padding.Top, c.Padding.Right, c.Padding.Bottom);
                        break;
                    case "paddingTop":
                        c.Padding = new Padding(c.Padding.Left, int.Parse(value), c.Padding.Right, c.Padding.Bottom);
                        break;
                    case "paddingRight":
                        c.Padding = new Padding(c.Padding.Left, c.Padding.Top, int.Parse(value), c.Padding.Bottom);
                        break;
                    case "paddingBottom":
                        c.Padding = new Padding(c.Padding.Left, c.Padding.Top, c.Padding.Right, int.Parse(value));
                        break;
                    // From here through the script and inject cases the unit is assumed to be a
                    // browser; eb or se is null for any other type.
                    case "downloadImages":
                        eb.DownloadImages = bool.Parse(value);
                        break;
                    case "downloadScripts":
                        eb.DownloadScripts = bool.Parse(value);
                        break;
                    case "downloadJava":
                        eb.DownloadJava = bool.Parse(value);
                        break;
                    case "downloadSounds":
                        eb.DownloadSounds = bool.Parse(value);
                        break;
                    case "downloadVideo":
                        eb.DownloadVideo = bool.Parse(value);
                        break;
                    case "downloadFrames":
                        eb.DownloadFrames = bool.Parse(value);
                        break;
                    case "downloadActiveX":
                        eb.DownloadActiveX = bool.Parse(value);
                        break;
                    // url starts navigation to the address; loading completes later and raises
                    // DocumentComplete, which the ScriptEngine handles.
                    case "url":
                        eb.Navigate(value);
                        break;
                    // source shows HTML text: the browser first navigates to a blank page, then
                    // the text, converted by Util.unicode, is set as the document source.
                    case "source":
                        eb.Navigate("about:blank");
                        eb.DocumentSource = Util.unicode(value);
                        break;
                    // Script commands go to the browser's ScriptEngine: execScript runs code, and
                    // the inject cases add a script or style from inline text passed through
                    // Util.unicode, from a local path or from an address.
                    case "execScript":
                        se.execScript(value);
                        break;
                    case "injectScriptBySource":
                        se.injectScriptBySource(Util.unicode(value));
                        break;
                    case "injectScriptByLocal":
                        se.injectScriptByLocal(value);
                        break;
                    case "injectScriptByUrl":
                        se.injectScriptByUrl(value);
                        break;
                    case "injectStyleBySource":
                        se.injectStyleBySource(Util.unicode(value));
                        break;
                    case "injectStyleByLocal":
                        se.injectStyleByLocal(value);
                        break;
                    case "injectStyleByUrl":
                        se.injectStyleByUrl(value);
                        break;
                    case "click":
                        // The task name is stored in the unit's Tag before the handler is
                        // subscribed, because the handler looks it up there. Writing the same
                        // event again replaces the subscription, so the task runs once a click.
                        ts[propName] = value;
                        c.Click -= new EventHandler(unit_Click);
                        c.Click += new EventHandler(unit_Click);
                        break;
                    // keyUp, keyDown and keyPress only add a subscription, so each write of the
                    // same event adds one more and the stored task runs once per subscription; the
                    // handler reads the task name from Tag when the event fires.
                    case "keyUp":
                        ts[propName] = value;
                        c.KeyUp += new KeyEventHandler(unit_KeyUp);
                        break;
                    case "keyDown":
                        ts[propName] = value;
                        c.KeyDown += new KeyEventHandler(unit_KeyDown);
                        break;
                    case "keyPress":
                        ts[propName] = value;
                        c.KeyPress += new KeyPressEventHandler(unit_KeyPress);
                        break;
                    // allowDrop must be true for the control to raise the drag events that
                    // dragEnter, dragOver, dragDrop and dragLeave subscribe to.
                    case "allowDrop":
                        c.AllowDrop = bool.Parse(value);
                        break;
                    // The drag handlers pass the first dropped file path to the task through
                    // execDrag.
                    case "dragDrop":
                        ts[propName] = value;
                        c.DragDrop += new DragEventHandler(unit_DragDrop);
                        break;
                    case "dragEnter":
                        ts[propName] = value;
                        c.DragEnter += new DragEventHandler(unit_DragEnter);
                        break;
                    case "dragOver":
                        ts[propName] = value;
                        c.DragOver += new DragEventHandler(unit_DragOver);
                        break;
                    case "dragLeave":
                        ts[propName] = value;
                        c.DragLeave += new EventHandler(unit_DragLeave);
                        break;
                    // mouseEnter, mouseLeave and mouseMove run tasks in the same way; mouseMove
                    // also passes the pointer position as the locals x and y.
                    case "mouseEnter":
                        ts[propName] = value;
                        c.MouseEnter += new EventHandler(unit_MouseEnter);
                        break;
                    case "mouseLeave":
                        ts[propName] = value;
                        c.MouseLeave += new EventHandler(unit_MouseLeave);
                        break;
                    case "mouseMove":
                        ts[propName] = value;
                        c.MouseMove += new MouseEventHandler(unit_MouseMove);
                        break;
                    default:
                        break;
                }
            }
            else if (u is ToolStripMenuItem)
            {
                // ToolStripMenuItem
                ToolStripItem c = (ToolStripMenuItem)u;
                // Tag property
                Dictionary<string, string> ts = (Dictionary<String, String>)c.Tag;
                // Menu items take a smaller set of properties, with no left, top, focus or key
                // events, and unknown names are ignored. c is typed as ToolStripItem, so only
                // members of that base class are used.
                switch (propName)
                {
                    case "width":
                        c.Width = int.Parse(value);
                        break;
                    case "height":
                        c.Height = int.Parse(value);
                        break;
                    case "text":
                        c.Text = value;
                        break;
                    case "visible":
                        c.Visible = bool.Parse(value);
                        break;
                    case "fontFamily":
                        c.Font = new Font(value, c.Font.Size);
                        break;
                    case "fontSize":
                        c.Font = new Font(c.Font.Name, float.Parse(value));
                        break;
                    case "backColor":
                        c.BackColor = Util.color(value);
                        break;
                    case "foreColor":
                        c.ForeColor = Util.color(value);
                        break;
                    // Text alignment applies to every menu item, since ToolStripItem itself has
                    // TextAlign.
                    case "textAlign":
                        switch (value)
                        {
                            case "BottomCenter":
                                c.TextAlign = ContentAlignment.BottomCenter;
                                break;
                            case "BottomLeft":
                                c.TextAlign = ContentAlignment.BottomLeft;
                                break;
                            case "BottomRight":
                                c.TextAlign = ContentAlignment.BottomRight;
                                break;
                            case "MiddleCenter":
                                c.TextAlign = ContentAlignment.MiddleCenter;
                                break;
                            case "MiddleLeft":
                                c.TextAlign = ContentAlignment.MiddleLeft;
                                break;
                            case "MiddleRight":
                                c.TextAlign = ContentAlignment.MiddleRight;
                                break;
                            case "TopCenter":
                                c.TextAlign = ContentAlignment.TopCenter;
                                break;
                            case "TopLeft":
                                c.TextAlign = ContentAlignment.TopLeft;
                                break;
                            case "TopRight":
                                c.TextAlign = ContentAlignment.TopRight;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "dock":
                        switch (value)
                        {
                            case "Bottom":
                                c.Dock = DockStyle.Bottom;
                                break;
                            case "Fill":
                                c.Dock = DockStyle.Fill;
                                break;
                            case "Left":
                                c.Dock = DockStyle.Left;
                                break;
                            case "None":
                                c.Dock = DockStyle.None;
                                break;
                            case "Right":
                                c.Dock = DockStyle.Right;
                                break;
                            case "Top":
                                c.Dock = DockStyle.Top;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "anchor":
                        switch (value)
                        {
                            case "Bottom":
                                c.Anchor = AnchorStyles.Bottom;
                                break;
                            case "Left":
                                c.Anchor = AnchorStyles.Left;
                                break;
                            case "None":
                                c.Anchor = AnchorStyles.None;
                                break;
                            case "Right":
                                c.Anchor = AnchorStyles.Right;
                                break;
                            case "Top":
                                c.Anchor = AnchorStyles.Top;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "margin":
                        c.Margin = new Padding(int.Parse(value));
                        break;
                    case "marginLeft":
                        c.Margin = new Padding(int.Parse(value), c.Margin.Top, c.Margin.Right, c.Margin.Bottom);
                        break;
                    case "marginTop":
                        c.Margin = new Padding(c.Margin.Left, int.Parse(value), c.Margin.Right, c.Margin.Bottom);
                        break;
                    case "marginRight":
                        c.Margin = new Padding(c.Margin.Left, c.Margin.Top, int.Parse(value), c.Margin.Bottom);
                        break;
                    case "marginBottom":
                        c.Margin = new Padding(c.Margin.Left, c.Margin.Top, c.Margin.Right, int.Parse(value));
                        break;
                    case "padding":
                        c.Padding = new Padding(int.Parse(value));
                        break;
                    case "paddingLeft":
                        c.Padding = new Padding(int.Parse(value), c.Padding.Top, c.Padding.Right, c.Padding.Bottom);
                        break;
                    case "paddingTop":
                        c.Padding = new Padding(c.Padding.Left, int.Parse(value), c.Padding.Right, c.Padding.Bottom);
                        break;
                    case "paddingRight":
                        c.Padding = new Padding(c.Padding.Left, c.Padding.Top, int.Parse(value), c.Padding.Bottom);
                        break;
                    case "paddingBottom":
                        c.Padding = new Padding(c.Padding.Left, c.Padding.Top, c.Padding.Right, int.Parse(value));
                        break;
                    // The same remove-then-add pattern as for controls keeps one click
                    // subscription per item; the handler reads the task name from the item's Tag.
                    case "click":
                        ts[propName] = value;
                        c.Click -= new EventHandler(unit_Click);
                        c.Click += new EventHandler(unit_Click);
                        break;
                    case "allowDrop":
                        c.AllowDrop = bool.Parse(value);
                        break;
                    case "dragDrop":
                        ts[propName] = value;
                        c.DragDrop += new DragEventHandler(unit_DragDrop);
                        break;
                    case "dragEnter":
                        ts[propName] = value;
                        c.DragEnter += new DragEventHandler(unit_DragEnter);
                        break;
                    case "dragOver":
                        ts[propName] = value;
                        c.DragOver += new DragEventHandler(unit_DragOver);
                        break;
                    case "dragLeave":
                        ts[propName] = value;
                        c.DragLeave += new EventHandler(unit_DragLeave);
                        break;
                    case "mouseEnter":
                        ts[propName] = value;
                        c.MouseEnter += new EventHandler(unit_MouseEnter);
                        break;
                    case "mouseLeave":
                        ts[propName] = value;
                        c.MouseLeave += new EventHandler(unit_MouseLeave);
                        break;
                    case "mouseMove":
                        ts[propName] = value;
                        c.MouseMove += new MouseEventHandler(unit_MouseMove);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets one property of a scene window from a string; unknown scenes and property names are
        /// ignored. Event properties store their task name in the form's Tag and use the same
        /// handlers as units, since a Form is itself a Control.
        /// </summary>
        public static void writeScene(String sceneName, String propName, String value)
        {
            if (!containsScene(sceneName)) return;
            SceneForm form = forms[sceneName];
            Dictionary<string, string> ts = (Dictionary<String, String>)form.Tag;
            // The content panel is looked up by key; width, height and backColor act on it as well
            // as on the window.
            Control panelContent = form.Controls["panelContent"];
            switch (propName)
            {
                case "icon":
                    // icon loads an image through Images.GetImage and converts it to an Icon with
                    // Images.ImageToIcon.
                    form.Icon = Images.ImageToIcon(Images.GetImage(value));
                    break;
                case "width":
                    // The value is the wanted content width, not the outer width: the window is
                    // set to it once, the panel's shortfall is measured, and the window is widened
                    // by that much. Example: value 400, window 400 leaves a 384-wide panel, so the
                    // window becomes 400 + 400 - 384 = 416 and the panel 400, if the panel follows
                    // the window's width.
                    int w = int.Parse(value);
                    form.Width = w;
                    form.Width = w + w - panelContent.Width;
                    break;
                case "height":
                    // Height uses the same correction, so the title bar and borders are added on
                    // top of the given content height.
                    int h = int.Parse(value);
                    form.Height = h;
                    form.Height = h + h - panelContent.Height;
                    break;
                case "left":
                    form.Left = int.Parse(value);
                    break;
                case "top":
                    form.Top = int.Parse(value);
                    break;
                case "text":
                    form.Text = value;
                    break;
                case "visible":
                    // Setting visible to true shows the window without blocking; false hides it
                    // without disposing, so it stays registered.
                    form.Visible = bool.Parse(value);
                    break;
                case "max":
                    form.MaximizeBox = bool.Parse(value);
                    break;
                case "min":
                    form.MinimizeBox = bool.Parse(value);
                    break;
                case "showInTaskbar":
                    form.ShowInTaskbar = bool.Parse(value);
                    break;
                case "topMost":
                    form.TopMost = bool.Parse(value);
                    break;
                // active and bringToFront ignore the value; each write acts on the window once.
                case "active":
                    form.Activate();
                    break;
                case "bringToFront":
                    form.BringToFront();
                    break;
                case "backColor":
                    // backColor is applied to panelContent too, so the content area shows the same
                    // color as the window.
                    form.BackColor = Util.color(value);
                    panelContent.BackColor = Util.color(value);
                    break;
                case "transparencyKey":
                    // Parts of the window painted in the transparencyKey color are drawn
                    // see-through.
                    form.TransparencyKey = Util.color(value);
                    break;
                case "allowDrop":
                    form.AllowDrop = bool.Parse(value);
                    break;
                // Scene drag and mouse events use the unit handlers with the form as sender, and
                // the form's Tag supplies the task names.
                case "dragDrop":
                    ts[propName] = value;
                    form.DragDrop += new DragEventHandler(unit_DragDrop);
                    break;
                case "dragEnter":
                    ts[propName] = value;
                    form.DragEnter += new DragEventHandler(unit_DragEnter);
                    break;
                case "dragOver":
                    ts[propName] = value;
                    form.DragOver += new DragEventHandler(unit_DragOver);
                    break;
                case "dragLeave":
                    ts[propName] = value;
                    form.DragLeave += new EventHandler(unit_DragLeave);
                    break;
                case "mouseEnter":
                    ts[propName] = value;
                    form.MouseEnter += new EventHandler(unit_MouseEnter);
                    break;
                case "mouseLeave":
                    ts[propName] = value;
                    form.MouseLeave += new EventHandler(unit_MouseLeave);
                    break;
                case "mouseMove":
                    ts[propName] = value;
                    form.MouseMove += new MouseEventHandler(unit_MouseMove);
                    break;
                // windowState, startPosition and borderStyle take exact enum names; other text
                // leaves the setting unchanged. startPosition matters only before the window is
                // first shown.
                case "windowState":
                    switch (value)
                    {
                        case "Maximized":
                            form.WindowState = FormWindowState.Maximized;
                            break;
                        case "Minimized":
                            form.WindowState = FormWindowState.Minimized;
                            break;
                        case "Normal":
                            form.WindowState = FormWindowState.Normal;
                            break;
                        default:
                            break;
                    }
                    break;
                case "startPosition":
                    switch (value)
                    {
                        case "CenterParent":
                            form.StartPosition = FormStartPosition.CenterParent;
                            break;
                        case "CenterScreen":
                            form.StartPosition = FormStartPosition.CenterScreen;
                            break;
                        case "Manual":
                            form.StartPosition = FormStartPosition.Manual;
                            break;
                        case "WindowsDefaultBounds":
                            form.StartPosition = FormStartPosition.WindowsDefaultBounds;
                            break;
                        case "WindowsDefaultLocation":
                            form.StartPosition = FormStartPosition.WindowsDefaultLocation;
                            break;
                        default:
                            break;
                    }
                    break;
                case "borderStyle":
                    switch (value)
                    {
                        case "Fixed3D":
                            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
                            break;
                        case "FixedDialog":
                            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                            break;
                        case "FixedSingle":
                            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                            break;
                        case "FixedToolWindow":
                            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                            break;
                        case "None":
                            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                            break;
                        case "Sizable":
                            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
                            break;
                        case "SizableToolWindow":
                            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns a scene property as a string. Booleans come back lowercased, such as "true",
        /// enums by name and numbers in decimal; an unknown scene gives "" for every property
        /// except "alive".
        /// </summary>
        public static String readScene(String sceneName, String propName)
        {
            // alive is answered before the registry check, so it reports "false" for an unknown
            // scene rather than "".
            if ("alive".Equals(propName))
            {
                return containsScene(sceneName).ToString().ToLower();
            }
            if (!containsScene(sceneName)) return "";
            SceneForm form = forms[sceneName];
            Control panelContent = form.Controls["panelContent"];
            switch (propName)
            {
                // width and height report panelContent, matching writeScene, which takes the
                // content size: writing width 400 reads back 400 when the correction worked.
                case "width":
                    return panelContent.Width + "";
                case "height":
                    return panelContent.Height + "";
                case "left":
                    return form.Left + "";
                case "top":
                    return form.Top + "";
                case "text":
                    return form.Text;
                case "visible":
                    return form.Visible.ToString().ToLower();
                case "max":
                    return form.MaximizeBox.ToString().ToLower();
                case "min":
                    return form.MinimizeBox.ToString().ToLower();
                case "showInTaskbar":
                    return form.ShowInTaskbar.ToString().ToLower();
                case "topMost":
                    return form.TopMost.ToString().ToLower();
                case "backColor":
                    // backColor returns Color.Name, which is a name such as "Red" for a named
                    // color and eight hex digits such as "ff336699" for any other, whereas
                    // transparencyKey below uses the HTML form "#336699".
                    return form.BackColor.Name;
                case "transparencyKey":
                    return ColorTranslator.ToHtml(form.TransparencyKey);
                case "allowDrop":
                    return form.AllowDrop.ToString().ToLower();
                case "windowState":
                    // Enum values turn into their names, such as "Maximized", the same text the
                    // matching write cases accept.
                    return form.WindowState + "";
                case "startPosition":
                    return form.StartPosition + "";
                case "borderStyle":
                    return form.FormBorderStyle + "";
                case "handle":
                    // The window handle is returned as a decimal number; reading it creates the
                    // handle if the window has none yet.
                    return form.Handle + "";
            }
            return "";
        }

        /// <summary>
        /// Returns a unit property as a string, or "" when the scene, the unit or the property is
        /// unknown, or when the property does not apply to the unit's type. Menu items answer a
        /// smaller set of names.
        /// </summary>
        public static String readUnit(String sceneName, String unitName, String propName)
        {
            if (!containsScene(sceneName)) return "";
            SceneForm form = forms[sceneName];
            if (!form.Components.ContainsKey(unitName)) return "";
            System.ComponentModel.Component u = form.Components[unitName];
            if (u is Control)
            {
                // Control
                Control c = (Control)u;
                switch (propName)
                {
                    case "handle":
                        // Reading Handle creates the control's window handle if needed; the number
                        // is the handle's decimal value.
                        return c.Handle + "";
                    case "width":
                        return c.Width + "";
                    case "height":
                        return c.Height + "";
                    case "left":
                        return c.Left + "";
                    case "top":
                        return c.Top + "";
                    case "text":
                        // Appending "" turns a null Text into an empty string.
                        return c.Text + "";
                    case "visible":
                        return c.Visible.ToString().ToLower() + "";
                    case "focus":
                        // focus reports whether the control has input focus now, not what was last
                        // written.
                        return c.Focused.ToString().ToLower() + "";
                    case "fontFamily":
                        return c.Font.FontFamily.Name;
                    case "fontSize":
                        // The size is formatted with the current culture, matching the float.Parse
                        // used when it was written.
                        return c.Font.Size + "";
                    case "backColor":
                        // Colors come back in HTML form: a known color gives its name and others
                        // "#rrggbb", without alpha.
                        return ColorTranslator.ToHtml(c.BackColor);
                    case "foreColor":
                        return ColorTranslator.ToHtml(c.ForeColor);
                    case "tabIndex":
                        return c.TabIndex + "";
                    case "dock":
                        return c.Dock + "";
                    case "margin":
                        // Padding.All is -1 when the four sides differ, so "margin" and "padding"
                        // read back -1 after a single side was changed.
                        return c.Margin.All + "";
                    case "marginLeft":
                        return c.Margin.Left + "";
                    case "marginTop":
                        return c.Margin.Top + "";
                    case "marginRight":
                        return c.Margin.Right + "";
                    case "marginBottom":
                        return c.Margin.Bottom + "";
                    case "padding":
                        return c.Padding.All + "";
                    case "paddingLeft":
                        return c.Padding.Left + "";
                    case "paddingTop":
                        return c.Padding.Top + "";
                    case "paddingRight":
                        return c.Padding.Right + "";
                    case "paddingBottom":
                        return c.Padding.Bottom + "";
                    case "allowDrop":
                        return c.AllowDrop.ToString().ToLower();
                    case "textAlign":
                        // A type-specific property on a unit of another type breaks out of the
                        // switch and ends with "".
                        if (c is Label)
                        {
                            Label l = (Label)c;
                            return l.TextAlign + "";
                        }
                        break;
                    case "borderStyle":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            return t.BorderStyle + "";
                        }
                        break;
                    case "readOnly":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            return t.ReadOnly.ToString().ToLower();
                        }
                        break;
                    case "multiline":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            return t.Multiline.ToString().ToLower();
                        }
                        break;
                    case "scrollBars":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            return t.ScrollBars + "";
                        }
                        break;
                    case "autoCompleteMode":
                        if (c is TextBox)
                        {
                            TextBox t = (TextBox)c;
                            return t.AutoCompleteMode + "";
                        }
                        break;
                    case "sizeMode":
                        if (c is PictureBox)
                        {
                            PictureBox p = (PictureBox)c;
                            return p.SizeMode + "";
                        }
                        break;
                    case "imageLocation":
                        if (c is PictureBox)
                        {
                            PictureBox p = (PictureBox)c;
                            return p.ImageLocation + "";
                        }
                        break;
                    case "image":
                        if (c is PictureBox)
                        {
                            PictureBox p = (PictureBox)c;
                            // The picture is returned as PNG base64 through Images.ImageToBase64,
                            // the form the "image" write case decodes.
                            return Images.ImageToBase64(p.Image, "png");
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (u is ToolStripMenuItem)
            {
                // Menu items answer the common properties they share with controls, plus textAlign
                // for every item.
                ToolStripMenuItem c = (ToolStripMenuItem)u;
                switch (propName)
                {
                    case "width":
                        return c.Width + "";
                    case "height":
                        return c.Height + "";
                    case "text":
                        return c.Text + "";
                    case "visible":
                        return c.Visible.ToString().ToLower() + "";
                    case "fontFamily":
                        return c.Font.FontFamily.Name;
                    case "fontSize":
                        return c.Font.Size + "";
                    case "backColor":
                        return ColorTranslator.ToHtml(c.BackColor);
                    case "foreColor":
                        return ColorTranslator.ToHtml(c.ForeColor);
                    case "dock":
                        return c.Dock + "";
                    case "margin":
                        return c.Margin.All + "";
                    case "marginLeft":
                        return c.Margin.Left + "";
                    case "marginTop":
                        return c.Margin.Top + "";
                    case "marginRight":
                        return c.Margin.Right + "";
                    case "marginBottom":
                        return c.Margin.Bottom + "";
                    case "padding":
                        return c.Padding.All + "";
                    case "paddingLeft":
                        return c.Padding.Left + "";
                    case "paddingTop":
                        return c.Padding.Top + "";
                    case "paddingRight":
                        return c.Padding.Right + "";
                    case "paddingBottom":
                        return c.Padding.Bottom + "";
                    case "allowDrop":
                        return c.AllowDrop.ToString().ToLower();
                    case "textAlign":
                        return c.TextAlign + "";
                    default:
                        break;
                }
            }
            return "";
        }

        /// <summary>
        /// Runs the task whose name was stored under "click" in the sender's Tag. The key is
        /// present because each click subscription in this class follows the write of that key; a
        /// null value skips the task.
        /// </summary>
        private static void unit_Click(object sender, EventArgs e)
        {
            if (sender is Control)
            {
                Control c = (Control)sender;
                // Tag property
                Dictionary<string, string> ts = (Dictionary<String, String>)c.Tag;
                if (null != ts)
                {
                    String clickV = ts["click"];
                    if (null != clickV)
                    {
                        // performTask runs the task by name; no event details are passed.
                        Tasks.performTask(clickV);
                    }
                }
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem c = (ToolStripMenuItem)sender;
                // Tag property
                Dictionary<string, string> ts = (Dictionary<String, String>)c.Tag;
                if (null != ts)
                {
                    String clickV = ts["click"];
                    if (null != clickV)
                    {
                        Tasks.performTask(clickV);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the keyUp task with the key passed as task locals: KeyValue is the numeric key
        /// code, and Alt, Shift and Control are "True" or "False" as bool text gives them, not the
        /// lowercase form the read methods use.
        /// </summary>
        private static void unit_KeyUp(object sender, KeyEventArgs e)
        {
            // A direct cast is enough because key events are subscribed on controls only.
            Control c = (Control)sender;
            // Tag property
            Dictionary<string, string> ts = (Dictionary<String, String>)c.Tag;
            if (null != ts)
            {
                String keyUpV = ts["keyUp"];
                if (null != keyUpV)
                {
                    Task task = Tasks.getTask(keyUpV);
                    task.setLocal("KeyValue", e.KeyValue + "");
                    task.setLocal("Alt", e.Alt + "");
                    task.setLocal("Shift", e.Shift + "");
                    task.setLocal("Control", e.Control + "");
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Same as unit_KeyUp for the keyDown task; KeyDown fires before KeyPress, which carries
        /// the typed character.
        /// </summary>
        private static void unit_KeyDown(object sender, KeyEventArgs e)
        {
            Control c = (Control)sender;
            // Tag property
            Dictionary<string, string> ts = (Dictionary<String, String>)c.Tag;
            if (null != ts)
            {
                String keyDownV = ts["keyDown"];
                if (null != keyDownV)
                {
                    Task task = Tasks.getTask(keyDownV);
                    task.setLocal("KeyValue", e.KeyValue + "");
                    task.setLocal("Alt", e.Alt + "");
                    task.setLocal("Shift", e.Shift + "");
                    task.setLocal("Control", e.Control + "");
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Runs the keyPress task with the typed character as the one-character local KeyChar.
        /// </summary>
        private static void unit_KeyPress(object sender, KeyPressEventArgs e)
        {
            Control c = (Control)sender;
            // Tag property
            Dictionary<string, string> ts = (Dictionary<String, String>)c.Tag;
            if (null != ts)
            {
                String keyPressV = ts["keyPress"];
                if (null != keyPressV)
                {
                    Task task = Tasks.getTask(keyPressV);
                    task.setLocal("KeyChar", e.KeyChar + "");
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Shared by dragEnter, dragOver and dragDrop. Only the first dropped file path is passed
        /// to the task, as the local "file"; for data that is not a file drop it is "".
        /// </summary>
        private static void execDrag(object sender, DragEventArgs e, String tagName)
        {
            Dictionary<string, string> ts = null;
            // The sender may be a unit control, a menu item or the scene window itself, whose Tag
            // holds the scene's task names.
            if (sender is Control)
            {
                Control c = (Control)sender;
                // Tag property
                ts = (Dictionary<String, String>)c.Tag;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem c = (ToolStripMenuItem)sender;
                // Tag property
                ts = (Dictionary<String, String>)c.Tag;
            }
            if (null != ts)
            {
                String dragV = ts[tagName];
                if (null != dragV)
                {
                    Task task = Tasks.getTask(dragV);
                    // GetData returns null when the drag carries no file list, which gives the ""
                    // case; for a file drop it holds the paths.
                    Array files = (Array)e.Data.GetData(DataFormats.FileDrop);
                    // Only element 0 is used: dropping three files passes just the first path.
                    String file = null == files ? "" : files.GetValue(0).ToString();
                    task.setLocal("file", file);
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Runs the dragOver task for each move over the target while dragging.
        /// </summary>
        private static void unit_DragOver(object sender, DragEventArgs e)
        {
            execDrag(sender, e, "dragOver");
        }

        /// <summary>
        /// Mirrors execDrag for dragLeave, except that no data comes with the event, so the task
        /// gets no file local.
        /// </summary>
        private static void unit_DragLeave(object sender, EventArgs e)
        {
            Dictionary<string, string> ts = null;
            if (sender is Control)
            {
                Control c = (Control)sender;
                // Tag property
                ts = (Dictionary<String, String>)c.Tag;
            }
            else if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem c = (ToolStripMenuItem)sender;
                // Tag property
                ts = (Dictionary<String, String>)c.Tag;
            }
            if (null != ts)
            {
                String dragLeaveV = ts["dragLeave"];
                if (null != dragLeaveV)
                {
                    Task task = Tasks.getTask(dragLeaveV);
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Runs the dragDrop task with the dropped file; the drop is accepted only when the drag
        /// effect is not None, which unit_DragEnter sets for file drops.
        /// </summary>
        private static void unit_DragDrop(object sender, DragEventArgs e)
        {
            execDrag(sender, e, "dragDrop");
        }

        /// <summary>
        /// Runs the mouseEnter task with no event data.
        /// </summary>
        private static void unit_MouseEnter(object sender, EventArgs e)
        {
            // Tag property, of a control or of a menu item
            Dictionary<string, string> ts = null;
            if (sender is Control) ts = (Dictionary<String, String>)((Control)sender).Tag;
            else if (sender is ToolStripMenuItem) ts = (Dictionary<String, String>)((ToolStripMenuItem)sender).Tag;
            if (null != ts)
            {
                String mouseEnter = ts["mouseEnter"];
                if (null != mouseEnter)
                {
                    Task task = Tasks.getTask(mouseEnter);
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Runs the mouseLeave task with no event data.
        /// </summary>
        private static void unit_MouseLeave(object sender, EventArgs e)
        {
            // Tag property, of a control or of a menu item
            Dictionary<string, string> ts = null;
            if (sender is Control) ts = (Dictionary<String, String>)((Control)sender).Tag;
            else if (sender is ToolStripMenuItem) ts = (Dictionary<String, String>)((ToolStripMenuItem)sender).Tag;
            if (null != ts)
            {
                String mouseLeave = ts["mouseLeave"];
                if (null != mouseLeave)
                {
                    Task task = Tasks.getTask(mouseLeave);
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Runs the mouseMove task with the pointer position; the event fires for every movement,
        /// so the task can run many times in a row.
        /// </summary>
        private static void unit_MouseMove(object sender, MouseEventArgs e)
        {
            // Tag property, of a control or of a menu item
            Dictionary<string, string> ts = null;
            if (sender is Control) ts = (Dictionary<String, String>)((Control)sender).Tag;
            else if (sender is ToolStripMenuItem) ts = (Dictionary<String, String>)((ToolStripMenuItem)sender).Tag;
            if (null != ts)
            {
                String mouseMove = ts["mouseMove"];
                if (null != mouseMove)
                {
                    Task task = Tasks.getTask(mouseMove);
                    // x and y are in pixels from the top-left of the sender's client area.
                    task.setLocal("x", e.X + "");
                    task.setLocal("y", e.Y + "");
                    task.perform();
                }
            }
        }

        /// <summary>
        /// Decides whether the drag may drop here, then runs the dragEnter task.
        /// </summary>
        private static void unit_DragEnter(object sender, DragEventArgs e)
        {
            // File drops get the Link effect and anything else None; with None the drop is refused
            // and dragDrop does not fire for that drag.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
            // The effect is already set when the task runs; the task gets the first file path, or
            // "" for data that is not a file drop.
            execDrag(sender, e, "dragEnter");
        }
    }
}

/*
 * Runs one script step: an Action holds a task name, a command category (Type), an operation (Op),
 * an optional label and string arguments, and perform() sends that pair to a static helper such as
 * Forms, Windows, Files, Apps, Browsers, Images or the input and sound helpers. Results go back to
 * the script as named globals through Globals.setGlobal, usually under the name given in the first
 * argument. Per-task state goes through Tasks locals keyed by TaskName. Control-flow operations
 * only record markers in those locals. Any exception is logged and turns into a false result,
 * while an unknown type or op matches nothing and still returns true.
 */
using System;
using System.ComponentModel;
using System.Net.Security;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Sockets;
using System.Management;
using csExWB;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using log4net.Layout;

namespace itask
{
    /// <summary>
    /// Holds one script step in plain settable properties that perform() reads at call time, so
    /// changing a property between calls changes what the next call does.
    /// </summary>
    public class Action : Component
    {
        /// <summary>
        /// Key into the Tasks local store for the LOCAL and FLOW operations, and part of the
        /// failure log message.
        /// </summary>
        private String taskName;
        /// <summary>
        /// Selects the outer switch in perform. Matching is exact and case-sensitive, and a null or
        /// unknown value matches no case, so perform does nothing and returns true.
        /// </summary>
        private String type;
        /// <summary>
        /// Selects the inner switch for the chosen type and must match an upper-case case label
        /// exactly, otherwise the step does nothing.
        /// </summary>
        private String op;
        /// <summary>
        /// Can be set from outside or at run time by the FLOW LABEL operation, which overwrites it
        /// with the resolved argument.
        /// </summary>
        private String label;
        /// <summary>
        /// Starts as an empty array, so a fresh Action holds no null. An operation that indexes it
        /// with too few entries throws IndexOutOfRangeException, which perform catches and reports
        /// as false.
        /// </summary>
        private String[] args = new String[0];


        public String TaskName
        {
            get { return taskName; }
            set { taskName = value; }
        }
        public String Type
        {
            get { return type; }
            set { type = value; }
        }
        public String Op
        {
            get { return op; }
            set { op = value; }
        }

        public String Label
        {
            get { return label; }
            set { label = value; }
        }
        /// <summary>
        /// The setter stores the array reference it is given and accepts null. With null, any
        /// operation that reads an argument throws NullReferenceException and perform returns
        /// false.
        /// </summary>
        public String[] Args
        {
            get { return args; }
            set { args = value; }
        }

        /// <summary>
        /// Runs the step once. Returns true when dispatch finished, even if nothing matched, and
        /// false when any exception was thrown and logged. Values meant for the script are written
        /// into globals rather than returned.
        /// </summary>
        public bool perform()
        {
            // Only the catch block clears this, so the result tells whether an exception was
            // thrown, not whether any case ran.
            bool status = true;
            try
            {
                // A switch on a string compares ordinally, and a null type falls through every
                // case without throwing.
                switch (type)
                {
                    // Sub-selectors under SHOW and HIDE (TASK, ALERT, TIP) are compared
                    // case-sensitively, and an unknown one does nothing.
                    case "THIS":
                        switch (op)
                        {
                            case "RELOAD":
                                Context.restart();
                                break;
                            case "EXIT":
                                Context.exit();
                                break;
                            case "SHOW":
                                switch (args[0])
                                {
                                    case "TASK":
                                        Context.showTask(args[1]);
                                        break;
                                    case "ALERT":
                                        // For ALERT and TIP only the third argument is resolved
                                        // through Util.val; the second is passed as written.
                                        Context.showAlert(args[1], Util.val(args[2]));
                                        break;
                                    case "TIP":
                                        Context.showTip(args[1], Util.val(args[2]));
                                        break;
                                }
                                break;
                            case "HIDE":
                                switch (args[0])
                                {
                                    case "TASK":
                                        Context.hideTask(args[1]);
                                        break;
                                }
                                break;
                            case "LOAD":
                                // The first argument goes to Context.execScript as written,
                                // without Util.val.
                                Context.execScript(args[0]);
                                break;
                        }
                        break;
                    // Every scene operation names the scene in args[0], except READ and EXISTS,
                    // whose first argument is the global that receives the result.
                    case "SCENE":
                        switch (op)
                        {
                            case "CREATE":
                                Forms.createScene(this, args[0]);
                                break;
                            case "SHOW":
                                // SHOW and HIDE write the visible property with the literal
                                // strings true and false.
                                Forms.writeScene(args[0], "visible", "true");
                                break;
                            case "HIDE":
                                Forms.writeScene(args[0], "visible", "false");
                                break;
                            case "DESTROY":
                                Forms.destroyScene(args[0]);
                                break;
                            case "WRITE":
                                Forms.writeScene(args[0], args[1], Util.val(args[2]));
                                break;
                            case "READ":
                                // The target global comes first, then the scene and the property,
                                // so READ takes three arguments, the same count as WRITE but in a
                                // different order.
                                Globals.setGlobal(args[0], Forms.readScene(args[1], args[2]));
                                break;
                            case "EXISTS":
                                // bool.ToString gives True or False, and ToLower turns that into
                                // true or false, the same spelling the other boolean results in
                                // this method use; for example, a found scene stores true.
                                Globals.setGlobal(args[0], Forms.containsScene(Util.val(args[1])).ToString().ToLower());
                                break;
                        }
                        break;
                    // GET, SELECT and LIST store their result under the global named in args[0].
                    // READ, WRITE and PLAY resolve their window argument through Util.val before
                    // use.
                    case "WINDOW":
                        switch (op)
                        {
                            case "GET":
                                Globals.setGlobal(args[0], Windows.getForegroundWindow());
                                break;
                            case "SELECT":
                                Globals.setGlobal(args[0], Windows.findWindow(Util.val(args[1]), Util.val(args[2])));
                                break;
                            case "PLAY":
                                // The second and third arguments must resolve to integer text;
                                // otherwise int.Parse throws FormatException and the step fails.
                                Windows.animateWindow(Util.val(args[0]), int.Parse(Util.val(args[1])), int.Parse(Util.val(args[2])));
                                break;
                            case "LIST":
                                Globals.setGlobal(args[0], Windows.listWindows());
                                break;
                            case "READ":
                                // The property selector here is args[2] and is case-sensitive,
                                // unlike FILE READ and APP READ, which lower-case a selector taken
                                // from args[0]. For example, args [w, h, left] stores the left
                                // position under w, and an unknown property stores nothing.
                                switch (args[2])
                                {
                                    case "text":
                                        Globals.setGlobal(args[0], Windows.getWindowText(Util.val(args[1])));
                                        break;
                                    case "left":
                                        // Appending an empty string turns the result into its
                                        // string form before it is stored, so 120 is stored as
                                        // "120".
                                        Globals.setGlobal(args[0], Windows.getWindowLeft(Util.val(args[1])) + "");
                                        break;
                                    case "top":
                                        Globals.setGlobal(args[0], Windows.getWindowTop(Util.val(args[1])) + "");
                                        break;
                                    case "width":
                                        Globals.setGlobal(args[0], Windows.getWindowWidth(Util.val(args[1])) + "");
                                        break;
                                    case "height":
                                        Globals.setGlobal(args[0], Windows.getWindowHeight(Util.val(args[1])) + "");
                                        break;
                                    case "visible":
                                        Globals.setGlobal(args[0], Windows.isWindowVisible(Util.val(args[1])) ? "true" : "false");
                                        break;
                                }
                                break;
                            case "WRITE":
                                // The window is args[0], the property args[1] and the value
                                // args[2]. All selectors here are case-sensitive, and an unmatched
                                // one does nothing.
                                switch (args[1])
                                {
                                    case "windowState":
                                        // Each state name maps to a fixed integer passed to
                                        // Windows.showWindow (Maximized 3, Minimized 2, Normal 1,
                                        // Hide 0). Any other spelling, such as maximized, does
                                        // nothing.
                                        switch (args[2])
                                        {
                                            case "Maximized":
                                                Windows.showWindow(Util.val(args[0]), 3);
                                                break;
                                            case "Minimized":
                                                Windows.showWindow(Util.val(args[0]), 2);
                                                break;
                                            case "Normal":
                                                Windows.showWindow(Util.val(args[0]), 1);
                                                break;
                                            case "Hide":
                                                Windows.showWindow(Util.val(args[0]), 0);
                                                break;
                                        }
                                        break;
                                    case "active":
                                        Windows.active(Util.val(args[0]));
                                        break;
                                    case "bringToFront":
                                        Windows.bringToFront(Util.val(args[0]));
                                        break;
                                }
                                break;
                        }
                        break;
                    // Directory paths are passed as written, without Util.val.
                    case "DIR":
                        switch (op)
                        {
                            case "CREATE":
                                Files.createDir(args[0]);
                                break;
                            case "DESTROY":
                                // args[1] must be text that bool.Parse accepts: true or false in
                                // any letter case, with surrounding whitespace allowed. Anything
                                // else throws FormatException and the step fails.
                                Files.destroyDir(args[0], bool.Parse(args[1]));
                                break;
                            case "LIST":
                                // The target global is args[0] and the directory is args[1].
                                Globals.setGlobal(args[0], Files.listFiles(args[1]));
                                break;
                            case "SELECT":
                                // SELECT reads no arguments and stores the choice in the fixed
                                // global DIR.
                                Globals.setGlobal("DIR", Files.selectDir());
                                break;
                            case "SHOW":
                                Files.showDir(args[0]);
                                break;
                            case "HIDE":
                                Files.hideDir(args[0]);
                                break;
                        }
                        break;
                    case "FILE":
                        switch (op)
                        {
                            case "EXISTS":
                                // The result is stored as lower-case true or false, as in SCENE
                                // EXISTS.
                                Globals.setGlobal(args[0], Files.exists(Util.val(args[1])).ToString().ToLower());
                                break;
                            case "DESTROY":
                                Files.destroyFile(args[0]);
                                break;
                            case "LOAD":
                                // The target global comes first; the path and the second value are
                                // both passed to Files.readFile as written.
                                Globals.setGlobal(args[0], Files.readFile(args[1], args[2]));
                                break;
                            case "SAVE":
                                // The path in args[0] and the value in args[3] are passed as
                                // written, the content is resolved through Util.val, and args[2]
                                // must parse as a boolean.
                                Files.writeFile(args[0], Util.val(args[1]), bool.Parse(args[2]), args[3]);
                                break;
                            case "SELECT":
                                // Like DIR SELECT, the choice goes into a fixed global, here FILE.
                                Globals.setGlobal("FILE", Files.selectFile());
                                break;
                            case "SHOW":
                                Files.showFile(args[0]);
                                break;
                            case "HIDE":
                                Files.hideFile(args[0]);
                                break;
                            case "MOVE":
                                // Stores Files.moveTo's result as true or false. A move that
                                // returns false is still a successful step, because only a thrown
                                // exception makes perform return false.
                                Globals.setGlobal(args[0], Files.moveTo(Util.val(args[1]), Util.val(args[2])) ? "true" : "false");
                                break;
                            case "COPY":
                                // Unlike MOVE, no result is stored, and the boolean is parsed from
                                // the resolved third argument rather than from raw text.
                                Files.copyTo(Util.val(args[0]), Util.val(args[1]), bool.Parse(Util.val(args[2])));
                                break;
                            case "READ":
                                // The selector in args[0] is lower-cased, so SIZE and size both
                                // match. The target global is args[1] and the path is args[2]. The
                                // "" + prefix turns each result into a string, so a null result is
                                // stored as empty text.
                                switch (args[0].ToLower())
                                {
                                    case "size":
                                        Globals.setGlobal(args[1], "" + Files.getSize(Util.val(args[2])));
                                        break;
                                    case "short_name":
                                        Globals.setGlobal(args[1], "" + Files.getShortName(Util.val(args[2])));
                                        break;
                                    case "short_name_no_ext":
                                        Globals.setGlobal(args[1], "" + Files.getShortNameWithoutExtension(Util.val(args[2])));
                                        break;
                                    case "ext":
                                        Globals.setGlobal(args[1], "" + Files.getExtension(Util.val(args[2])));
                                        break;
                                    case "directory":
                                        Globals.setGlobal(args[1], "" + Files.getDirectory(Util.val(args[2])));
                                        break;
                                }
                                break;
                        }
                        break;
                    // Writes the resolved message at the level named by args[0], matched
                    // case-insensitively. An unknown level writes nothing and the step still
                    // returns true.
                    case "LOG":
                        switch (op)
                        {
                            case "WRITE":
                                switch (args[0].ToLower())
                                {
                                    case "debug":
                                        Logger.Debug(typeof(Action), Util.val(args[1]));
                                        break;
                                    case "info":
                                        Logger.Info(typeof(Action), Util.val(args[1]));
                                        break;
                                    case "warn":
                                        Logger.Warn(typeof(Action), Util.val(args[1]));
                                        break;
                                    case "error":
                                        Logger.Error(typeof(Action), Util.val(args[1]));
                                        break;
                                }
                                break;
                        }
                        break;
                    // Globals are read and written as strings, so the arithmetic cases parse both
                    // sides with int.Parse, compute in int and write the decimal text back into
                    // the same global.
                    case "GLOBAL":
                        switch (op)
                        {
                            case "DESTROY":
                                Globals.destroyGlobal(args[0]);
                                break;
                            case "READ":
                                // READ copies from args[1] into args[0], while COPY goes the other
                                // way, from args[0] into args[1]. Mixing them up overwrites the
                                // wrong global.
                                Globals.setGlobal(args[0], Globals.getGlobal(args[1]));
                                break;
                            case "WRITE":
                                // Only WRITE resolves its value through Util.val; READ and COPY
                                // take global names as written.
                                Globals.setGlobal(args[0], Util.val(args[1]));
                                break;
                            case "COPY":
                                Globals.setGlobal(args[1], Globals.getGlobal(args[0]));
                                break;
                            case "ADD":
                                // With global n holding 7 and args [n, 5], the result 12 is stored
                                // back as "12". A non-numeric current value makes int.Parse throw,
                                // so the step fails and n is left unchanged.
                                Globals.setGlobal(args[0], (int.Parse(Globals.getGlobal(args[0])) + int.Parse(Util.val(args[1]))) + "");
                                break;
                            case "MINUS":
                                Globals.setGlobal(args[0], (int.Parse(Globals.getGlobal(args[0])) - int.Parse(Util.val(args[1]))) + "");
                                break;
                            case "MULTIPLY":
                                Globals.setGlobal(args[0], (int.Parse(Globals.getGlobal(args[0])) * int.Parse(Util.val(args[1]))) + "");
                                break;
                            case "DEVIDE":
                                // Integer division truncates toward zero, so 7 divided by 2 stores
                                // 3 and -7 stores -3. A divisor of 0 throws DivideByZeroException
                                // and the step fails.
                                Globals.setGlobal(args[0], (int.Parse(Globals.getGlobal(args[0])) / int.Parse(Util.val(args[1]))) + "");
                                break;
                            case "MOD":
                                // The remainder takes the sign of the dividend: 7 mod 3 stores 1
                                // and -7 mod 3 stores -1. A zero divisor throws, as with DEVIDE.
                                Globals.setGlobal(args[0], (int.Parse(Globals.getGlobal(args[0])) % int.Parse(Util.val(args[1]))) + "");
                                break;
                        }
                        break;
                    // Locals are keyed by this action's taskName, so all actions carrying the same
                    // task name share them. READ copies one local into a global.
                    case "LOCAL":
                        switch (op)
                        {
                            case "READ":
                                // The target global is args[0], and the local's name is resolved
                                // through Util.val.
                                Globals.setGlobal(args[0], Tasks.getLocal(taskName, Util.val(args[1])));
                                break;
                            case "WRITE":
                                Tasks.setLocal(taskName, Util.val(args[0]), Util.val(args[1]));
                                break;
                        }
                        break;
                    case "APP":
                        switch (op)
                        {
                            case "LOAD":
                                // APP operations resolve their app argument through Util.val, and
                                // EXISTS stores lower-case true or false.
                                Apps.loadApp(Util.val(args[0]));
                                break;
                            case "EXIT":
                                Apps.exitApp(Util.val(args[0]), Util.val(args[1]));
                                break;
                            case "EXISTS":
                                Globals.setGlobal(args[0], Apps.isAppRunning(Util.val(args[1])).ToString().ToLower());
                                break;
                            case "READ":
                                // count reads no further argument. The other selectors pass
                                // args[2] as written, together with the selector name, to
                                // Apps.readApp.
                                switch (args[0].ToLower())
                                {
                                    case "count":
                                        Globals.setGlobal(args[1], "" + Apps.count());
                                        break;
                                    case "id":
                                        Globals.setGlobal(args[1], Apps.readApp(args[2], "id"));
                                        break;
                                    case "window_handle":
                                        Globals.setGlobal(args[1], Apps.readApp(args[2], "window_handle"));
                                        break;
                                    case "window_title":
                                        Globals.setGlobal(args[1], Apps.readApp(args[2], "window_title"));
                                        break;
                                }
                                break;
                        }
                        break;
                    case "UNIT":
                        switch (op)
                        {
                            case "CREATE":
                                // Units are addressed by args[0] and args[1], ahead of any
                                // property or value. READ puts the target global first, which
                                // moves those two to args[1] and args[2].
                                Forms.createUnit(args[0], args[1], args[2]);
                                break;
                            case "SHOW":
                                Forms.writeUnit(args[0], args[1], "visible", "true");
                                break;
                            case "HIDE":
                                Forms.writeUnit(args[0], args[1], "visible", "false");
                                break;
                            case "DESTROY":
                                Forms.destroyUnit(args[0], args[1]);
                                break;
                            case "WRITE":
                                Forms.writeUnit(args[0], args[1], args[2], Util.val(args[3]));
                                break;
                            case "READ":
                                Globals.setGlobal(args[0], Forms.readUnit(args[1], args[2], args[3]));
                                break;
                        }
                        break;
                    // Each operation copies the arguments after its fixed leading ones into a new
                    // array and passes that as the trailing list.
                    case "HTTP":
                        switch (op)
                        {
                            case "POST":
                                // POST keeps four leading arguments and copies the rest; for
                                // example, args [r, a, b, c, x, y] gives postArgs [x, y]. With
                                // fewer than four arguments the length is negative, so the
                                // allocation throws OverflowException and the step fails.
                                string[] postArgs = new String[args.Length - 4];
                                for (int i = 4, len = args.Length; i < len; i++)
                                {
                                    postArgs[i - 4] = args[i];
                                }
                                Globals.setGlobal(args[0], Browsers.post(Util.val(args[1]), Util.val(args[2]), args[3], postArgs));
                                break;
                            case "GET":
                                // GET keeps three leading arguments, so args [r, a, b, x] gives
                                // [x], and exactly three gives an empty trailing array.
                                string[] getArgs = new String[args.Length - 3];
                                for (int i = 3, len = args.Length; i < len; i++)
                                {
                                    getArgs[i - 3] = args[i];
                                }
                                Globals.setGlobal(args[0], Browsers.get(Util.val(args[1]), args[2], getArgs));
                                break;
                            case "SAVE":
                                string[] saveArgs = new String[args.Length - 3];
                                for (int i = 3, len = args.Length; i < len; i++)
                                {
                                    saveArgs[i - 3] = args[i];
                                }
                                // SAVE splits its arguments like GET and stores the download
                                // result as true or false. A false result is still a successful
                                // step.
                                Globals.setGlobal(args[0], Browsers.download(Util.val(args[1]), args[2], saveArgs) ? "true" : "false");
                                break;
                        }
                        break;
                    // These cases do not change what perform itself does next. They either record
                    // markers in the task's locals under the fixed keys skip, return, goto and
                    // goto_label, or pause the thread.
                    case "FLOW":
                        switch (op)
                        {
                            case "IF":
                                // Tests the global named by args[0] with Util.fit against args[1]
                                // and the resolved args[2]. args[3] is stored under skip only when
                                // the test fails, so a passing test leaves any earlier skip value
                                // in place.
                                if (!Util.fit(Globals.getGlobal(args[0]), args[1], Util.val(args[2])))
                                {
                                    // With only three arguments the step succeeds when the test
                                    // holds and throws IndexOutOfRangeException when it fails.
                                    // Concatenating with "" stores empty text instead of null.
                                    Tasks.setLocal(this.taskName, "skip", args[3] + "");
                                }
                                break;
                            case "RETURN":
                                Tasks.setLocal(this.taskName, "return", "true");
                                break;
                            case "GOTO":
                                Tasks.setLocal(this.taskName, "goto", args[0]);
                                break;
                            case "GOTO_LABEL":
                                Tasks.setLocal(this.taskName, "goto_label", args[0]);
                                break;
                            case "WAIT":
                                // Blocks the calling thread for the resolved number of
                                // milliseconds. -1 waits indefinitely, and any other negative
                                // number throws ArgumentOutOfRangeException, which fails the step.
                                Thread.Sleep(int.Parse(Util.val(args[0])));
                                break;
                            case "LABEL":
                                // Changes this Action's own Label rather than a task local, so the
                                // new value stays with this object for later reads.
                                this.Label = Util.val(args[0]);
                                break;
                        }
                        break;
                    // The selector in args[0] is lower-cased, and the target global is args[1].
                    case "SCREEN":
                        switch (op)
                        {
                            case "LOCK":
                                Screens.lockScreen();
                                break;
                            case "READ":
                                switch (args[0].ToLower())
                                {
                                    case "width":
                                        Globals.setGlobal(args[1], Screens.getWidth());
                                        break;
                                    case "height":
                                        Globals.setGlobal(args[1], Screens.getHeight());
                                        break;
                                    case "color":
                                        // The coordinates in args[2] and args[3] are parsed as
                                        // written, without Util.val, unlike IMAGE READ color.
                                        Globals.setGlobal(args[1], Screens.getColor(int.Parse(args[2]), int.Parse(args[3])));
                                        break;
                                    case "capture":
                                        // Only calls Screens.captureScreen and stores nothing, so
                                        // args[1] is not read.
                                        Screens.captureScreen();
                                        break;
                                }
                                break;
                        }
                        break;
                    case "CMD":
                        switch (op)
                        {
                            case "LOAD":
                                // LOAD and WAIT make the identical call and both store the result.
                                // PLAY starts the command in the background and does not wait.
                                Globals.setGlobal(args[0], Apps.cmd(Util.val(args[1])));
                                break;
                            case "WAIT":
                                Globals.setGlobal(args[0], Apps.cmd(Util.val(args[1])));
                                break;
                            case "PLAY":
                                // PLAY has no target global, so its command is args[0] rather than
                                // args[1].
                                Apps.cmdInBackground(Util.val(args[0]));
                                break;
                        }
                        break;
                    // OPEN turns mute off and CLOSE turns it on. ADD and MINUS step the volume and
                    // read no arguments, while WRITE sets it from args[0] parsed as an integer.
                    case "SOUND":
                        switch (op)
                        {
                            case "BEEP":
                                // Both values are parsed from raw text, and a non-numeric one
                                // fails the step.
                                Sounds.beep(int.Parse(args[0]), int.Parse(args[1]));
                                break;
                            case "PLAY":
                                Sounds.play(args[0]);
                                break;
                            case "OPEN":
                                Sounds.muteOff();
                                break;
                            case "CLOSE":
                                Sounds.muteOn();
                                break;
                            case "ADD":
                                Sounds.volumeUp();
                                break;
                            case "MINUS":
                                Sounds.volumeDown();
                                break;
                            case "WRITE":
                                Sounds.setVolume(int.Parse(args[0]));
                                break;
                        }
                        break;
                    // READ takes the target global in args[0] and a lower-cased selector in
                    // args[1], the reverse of the IMAGE and APP READ order. length and current are
                    // stored as strings.
                    case "MEDIA":
                        switch (op)
                        {
                            case "PLAY":
                                Medias.play(Util.val(args[0]));
                                break;
                            case "PAUSE":
                                Medias.pause();
                                break;
                            case "RESUME":
                                Medias.resume();
                                break;
                            case "STOP":
                                Medias.stop();
                                break;
                            case "READ":
                                switch (args[1].ToLower())
                                {
                                    case "file":
                                        Globals.setGlobal(args[0], Medias.getCurrentFile());
                                        break;
                                    case "length":
                                        Globals.setGlobal(args[0], "" + Medias.length());
                                        break;
                                    case "current":
                                        Globals.setGlobal(args[0], "" + Medias.current());
                                        break;
                                }
                                break;
                        }
                        break;
                    case "MIDI":
                        switch (op)
                        {
                            case "PLAY":
                                // Needs five arguments, none resolved through Util.val. The first
                                // and third must parse as integers.
                                Midis.play(int.Parse(args[0]), args[1], int.Parse(args[2]), args[3], args[4]);
                                break;
                            case "PAUSE":
                                Midis.pause();
                                break;
                            case "RESUME":
                                Midis.resume();
                                break;
                            case "STOP":
                                Midis.stop();
                                break;
                        }
                        break;
                    // CLICK here and MOUSE CLICK both call Mouses.click.
                    case "MOUSE_LEFT":
                        switch (op)
                        {
                            case "UP":
                                Mouses.leftUp();
                                break;
                            case "DOWN":
                                Mouses.leftDown();
                                break;
                            case "CLICK":
                                Mouses.click();
                                break;
                        }
                        break;
                    case "MOUSE_RIGHT":
                        switch (op)
                        {
                            case "UP":
                                Mouses.rightUp();
                                break;
                            case "DOWN":
                                Mouses.rightDown();
                                break;
                            case "CLICK":
                                Mouses.rightClick();
                                break;
                        }
                        break;
                    case "MOUSE_MIDDLE":
                        switch (op)
                        {
                            case "UP":
                                Mouses.middleUp();
                                break;
                            case "DOWN":
                                Mouses.middleDown();
                                break;
                            case "CLICK":
                                Mouses.middleClick();
                                break;
                        }
                        break;
                    // UP is an alias of FORWARD and DOWN of BACK. CLICK maps to the middle-button
                    // click, the same call as MOUSE_MIDDLE CLICK.
                    case "MOUSE_WHEEL":
                        switch (op)
                        {
                            case "FORWARD":
                                Mouses.wheelForward();
                                break;
                            case "BACK":
                                Mouses.wheelBack();
                                break;
                            case "UP":
                                Mouses.wheelForward();
                                break;
                            case "DOWN":
                                Mouses.wheelBack();
                                break;
                            case "CLICK":
                                Mouses.middleClick();
                                break;
                        }
                        break;
                    case "MOUSE":
                        switch (op)
                        {
                            case "CLICK":
                                Mouses.click();
                                break;
                            case "MOVE":
                                // The coordinates are parsed from the raw text of args[0] and
                                // args[1].
                                Mouses.moveTo(int.Parse(args[0]), int.Parse(args[1]));
                                break;
                        }
                        break;
                    case "CLIP":
                        switch (op)
                        {
                            case "READ":
                                // The clipboard text is stored under the global named in args[0],
                                // while WRITE resolves its text through Util.val.
                                Globals.setGlobal(args[0], Clips.getClip());
                                break;
                            case "WRITE":
                                Clips.setClip(Util.val(args[0]));
                                break;
                        }
                        break;
                    case "WIFI":
                        break;
                    case "KEY":
                        switch (op)
                        {
                            case "WRITE":
                                Keyboards.send(Util.val(args[0]));
                                break;
                            case "WAIT":
                                Keyboards.sendWait(Util.val(args[0]));
                                break;
                        }
                        break;
                    // After LOAD no call takes an image argument, so READ, WRITE, SAVE and DESTROY
                    // act on state kept inside Images, such as an image set by LOAD or by a base64
                    // WRITE.
                    case "IMAGE":
                        switch (op)
                        {
                            case "LOAD":
                                Images.load(Util.val(args[0]));
                                break;
                            case "READ":
                                switch (args[0].ToLower())
                                {
                                    case "width":
                                        Globals.setGlobal(args[1], "" + Images.getWidth());
                                        break;
                                    case "height":
                                        Globals.setGlobal(args[1], "" + Images.getHeight());
                                        break;
                                    case "size":
                                        // Joins width and height with a comma, so a 200 by 100
                                        // image stores "200,100".
                                        Globals.setGlobal(args[1], "" + Images.getWidth() + "," + Images.getHeight());
                                        break;
                                    case "color":
                                        Globals.setGlobal(args[1], Images.getColor(int.Parse(Util.val(args[2])), int.Parse(Util.val(args[3]))));
                                        break;
                                    case "base64":
                                        Globals.setGlobal(args[1], Images.getBase64(Util.val(args[2])));
                                        break;
                                }
                                break;
                            case "WRITE":
                                switch (args[0].ToLower())
                                {
                                    case "width":
                                        // Resizes to the new width and keeps the current height
                                        // read just before, so a 200 by 100 image given width 50
                                        // becomes 50 by 100. The height case works the same way
                                        // for the other side.
                                        Images.resize(int.Parse(Util.val(args[1])), Images.getHeight());
                                        break;
                                    case "height":
                                        Images.resize(Images.getWidth(), int.Parse(Util.val(args[1])));
                                        break;
                                    case "size":
                                        Images.resize(int.Parse(Util.val(args[1])), int.Parse(Util.val(args[2])));
                                        break;
                                    case "color":
                                        Images.writeColor(int.Parse(Util.val(args[1])), int.Parse(Util.val(args[2])), Util.val(args[3]));
                                        break;
                                    case "flip":
                                        // The axis is resolved and compared case-insensitively.
                                        // Any value other than x or y leaves the image unchanged
                                        // and the step still succeeds.
                                        if ("x".Equals(Util.val(args[1]).ToLower()))
                                        {
                                            Images.flipX();
                                        }
                                        else if ("y".Equals(Util.val(args[1]).ToLower()))
                                        {
                                            Images.flipY();
                                        }
                                        break;
                                    case "crop":
                                        // Takes four integers from args[1] to args[4], all
                                        // resolved and parsed. Any non-numeric one throws before
                                        // Images.crop is called.
                                        Images.crop(int.Parse(Util.val(args[1])), int.Parse(Util.val(args[2])), int.Parse(Util.val(args[3])), int.Parse(Util.val(args[4])));
                                        break;
                                    case "base64":
                                        Images.loadFromBase64(Util.val(args[1]));
                                        break;
                                }
                                break;
                            case "SAVE":
                                Images.save(Util.val(args[0]));
                                break;
                            case "DESTROY":
                                Images.clear();
                                break;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Receives every exception from the cases above, including
                // IndexOutOfRangeException for missing arguments, FormatException from int.Parse
                // or bool.Parse, and DivideByZeroException. The message names the step, for
                // example task[backup] perform action[GLOBAL.DEVIDE] failed, and the exception is
                // attached.
                Logger.Error(typeof(Action), "task[" + taskName + "] perform action[" + type + "." + op + "] failed", e);
                status = false;
            }
            return status;
        }
    }
}

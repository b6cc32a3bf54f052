/*
 * Launches programs and shell commands, and finds, inspects and ends running processes through
 * System.Diagnostics.Process. A name that contains a colon is treated as a full executable path
 * and compared with each process's main module file name; any other name is matched as a process
 * name. getApp does this lookup, isAppRunning and readApp build on it, and exitApp repeats the
 * same split itself before handing the comparison to Util.fit. Exceptions from starting, reading
 * modules or killing are swallowed, so callers get false, null or empty strings instead. No state
 * is kept between calls.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace itask {
    class Apps {

        /// <summary>
        /// Any exception from Process.Start turns into false; true only means the start call did
        /// not throw, not that the program is still running.
        /// </summary>
        public static bool loadApp(string path) {
            bool r = true;
            try {
                Process.Start(path);
            } catch {
                r = false;
            }
            return r;
        }

        /// <summary>
        /// Runs the text through cmd.exe /c and returns only standard output. Error output is
        /// redirected and read away, but not included in the result.
        /// </summary>
        public static string cmd(string command) {
            Process cmd = new Process();
            cmd.StartInfo.FileName = "cmd.exe";
            cmd.StartInfo.Arguments = "/c "+command;
            cmd.StartInfo.UseShellExecute = false; //是否使用外壳程序启动进程。
            cmd.StartInfo.RedirectStandardInput = true;//重定向输入流。
            cmd.StartInfo.RedirectStandardOutput = true;//重定向输出流。
            cmd.StartInfo.RedirectStandardError = true;//重定向错误流。
            cmd.StartInfo.CreateNoWindow = true;//是否在新窗口启动该进程。
            cmd.Start();
            // Drained in the background, so a command that writes much to it does not block.
            cmd.BeginErrorReadLine();
            cmd.StandardInput.WriteLine("exit");//执行退出命令。
            //获取执行过程中cmd的输出
            string tmp = cmd.StandardOutput.ReadToEnd();
            cmd.WaitForExit();
            cmd.Close();
            return tmp;
        }
        /// <summary>
        /// Starts the command with no redirection and no window and returns at once; Close only
        /// releases this Process object's handle, so the command keeps running and its output and
        /// exit code are never seen.
        /// </summary>
        public static void cmdInBackground(string command) {
            Process cmd = new Process();
            cmd.StartInfo.FileName = "cmd.exe";
            cmd.StartInfo.Arguments = "/c "+command;
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.CreateNoWindow = true;
            cmd.Start();
            cmd.Close();
        }

        /// <summary>
        /// True when getApp finds at least one match by path or by process name.
        /// </summary>
        public static bool isAppRunning( string name ) {
            Process o = getApp( name );
            return null != o;
        }

        // name: "notepad"
        // name: "d:/app/notepad.exe"
        public static Process getApp( string name ) {
            Process res = null;

            Process[] apps;
            if( name.Contains( ":" ) ) {
                apps = Process.GetProcesses();
                foreach( Process app in apps ) {
                    // A process whose module cannot be read, such as a system one, is passed over.
                    try {
                        if( app.MainModule.FileName.Equals( name ) ) {
                            res = app;
                            break;
                        }
                    } catch { }
                }
            } else {
                apps = Process.GetProcessesByName( name );
                if( apps.Length > 0 ) {
                    res = apps[0];
                }
            }

            return res;
        }

        /// <summary>
        /// Each process name appears once, at the position of its first instance, so three notepad
        /// processes add one "notepad" line.
        /// </summary>
        public static string listApps() {
            List<string> aResult = new List<string>();
            Process[] apps = Process.GetProcesses();
            string name;
            foreach( Process app in apps ) {
                name = app.ProcessName;
                if( aResult.Contains( name ) ) {
                } else
                    aResult.Add( name );
            }
            return String.Join( "\n", aResult.ToArray() );
        }

        public static int count() {
            return Process.GetProcesses().Length;
        }

        /// <summary>
        /// The key is compared in lower case, so "ID" and "id" both give the process Id as decimal
        /// text; an unknown key or a missing process gives an empty string, and window_handle gives
        /// the handle as a number, 0 when there is no main window.
        /// </summary>
        public static string readApp( string name, string key ) {
            //Name, Format(id,window_handle,window_title)
            Process o = getApp( name );
            if( null == o )
                return "";

            string res = "";
            switch( key.ToLower() ) {
                case "id":
                    res = o.Id + "";
                    break;
                case "window_handle":
                    res = o.MainWindowHandle + "";
                    break;
                case "window_title":
                    res = o.MainWindowTitle;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Every process is tested, not only the first, and each one for which Util.fit(s2, op,
        /// name) holds is killed; kill failures are ignored.
        /// </summary>
        public static void exitApp( string op, string name ) {
            Process[] apps = Process.GetProcesses();
            string s2;
            foreach( Process psa in apps ) {
                // Reset for each process so that a module path that cannot be read leaves s2 empty
                // instead of reusing the previous process's path.
                s2 = "";
                if( null != name && name.Contains( ":" ) ) {
                    try {
                        s2 = psa.MainModule.FileName;
                    } catch { }
                } else {
                    s2 = psa.ProcessName;
                }

                if( Util.fit( s2, op, name ) ) {
                    try {
                        psa.Kill();
                    } catch { }
                }
            }
        }
    }
}

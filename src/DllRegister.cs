using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace itask
{
    class DllRegister
    {
        /// <summary>
        /// Registers the browser control's COM helper when it lies beside the program. A failure
        /// is logged and never stops the start.
        /// </summary>
        public static void regist()
        {
            string dll = Path.Combine(Application.StartupPath, "csExWBDLMan.dll");
            if (!File.Exists(dll)) return;
            try
            {
                Process p = Process.Start("regsvr32", "/s \"" + dll + "\"");
                p.WaitForExit();
            }
            catch (Exception e)
            {
                Logger.Error(typeof(DllRegister), "regist [" + dll + "] failed", e);
            }
        }
    }
}

/*
 * Starts MainForm only in the first instance, using a mutex named after the product; later
 * instances exit at once. After the message loop ends, the mutex is released and the application
 * restarts if restart was set.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace itask {
    static class Program {
        /// <summary>
        /// Read only once, after Application.Run returns.
        /// </summary>
        public static bool restart = false;
        

        private static void init() {
            bool res;
            // res is true only when this call created the mutex and so owns it.
            Mutex v = new Mutex( true, Application.ProductName, out res );
            if( res ) {
                DllRegister.regist();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault( false );
                Application.Run( new MainForm() );
                v.ReleaseMutex();
                v.Close();

                if( restart ) {
                    Application.Restart();
                }
            } else {
                Application.Exit();
            }
        }

        [STAThread]
        static void Main() {
            init();
        }


    }
}

using System;
using System.Text;
using System.Runtime.InteropServices;

namespace itask
{
    /// <summary>
    /// Plays one MP3 at a time through MCI, under the alias itask_mp3. Times are in ms.
    /// </summary>
    internal class MediaMp3
    {
        [DllImport("winmm")]
        private static extern int mciSendString(string lpstrCommand, StringBuilder lpstrReturnString, int uReturnLength, IntPtr hwndCallback);

        private const string ALIAS = "itask_mp3";

        public static void play(string file)
        {
            // An earlier file still open under the alias would make the open fail.
            send("close " + ALIAS);
            send("open \"" + file + "\" type mpegvideo alias " + ALIAS);
            send("play " + ALIAS);
        }

        public static void pause()
        {
            send("pause " + ALIAS);
        }

        public static void resume()
        {
            send("resume " + ALIAS);
        }

        public static void stop()
        {
            send("stop " + ALIAS);
            send("close " + ALIAS);
        }

        public static int length()
        {
            return status("length");
        }

        public static int current()
        {
            return status("position");
        }

        // 0 when nothing is open.
        private static int status(string item)
        {
            StringBuilder buffer = new StringBuilder(128);
            mciSendString("status " + ALIAS + " " + item, buffer, buffer.Capacity, IntPtr.Zero);
            int value;
            int.TryParse(buffer.ToString(), out value);
            return value;
        }

        // A failed command is logged; the step goes on.
        private static void send(string command)
        {
            int res = mciSendString(command, null, 0, IntPtr.Zero);
            Logger.Debug(typeof(MediaMp3), "mci[" + command + "] => " + res);
        }
    }
}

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
            send("close " + ALIAS, false);
            send("open \"" + file + "\" type mpegvideo alias " + ALIAS, true);
            send("play " + ALIAS, true);
        }

        public static void pause()
        {
            send("pause " + ALIAS, true);
        }

        public static void resume()
        {
            send("resume " + ALIAS, true);
        }

        public static void stop()
        {
            send("stop " + ALIAS, false);
            send("close " + ALIAS, false);
        }

        public static int length()
        {
            return status("length");
        }

        public static int current()
        {
            return status("position");
        }

        // 0 when nothing is open or the answer is not a number.
        private static int status(string item)
        {
            StringBuilder buffer = new StringBuilder(128);
            int res = mciSendString("status " + ALIAS + " " + item, buffer, buffer.Capacity, IntPtr.Zero);
            if (0 != res) return 0;
            int value;
            return int.TryParse(buffer.ToString().Trim(), out value) ? value : 0;
        }

        // A failed command throws when it must succeed, else it is only logged.
        private static void send(string command, bool required)
        {
            int res = mciSendString(command, null, 0, IntPtr.Zero);
            if (0 == res)
            {
                Logger.Debug(typeof(MediaMp3), command);
                return;
            }
            if (required)
            {
                throw new InvalidOperationException("mci[" + command + "] failed: " + res);
            }
            Logger.Debug(typeof(MediaMp3), "mci[" + command + "] failed: " + res);
        }
    }
}

using System;
using System.Media;
using System.Runtime.InteropServices;

namespace itask
{
    /// <summary>
    /// Beeps, system sounds and the wave output volume. Volumes are percents 0–100; the device
    /// keeps them as 0..0xFFFF per channel (low word left, high word right).
    /// </summary>
    internal class Sounds
    {
        [DllImport("kernel32")]
        private static extern bool Beep(int dwFreq, int dwDuration);

        [DllImport("winmm")]
        private static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        private const int STEP = 10;

        // The device volume muteOn replaced, put back by muteOff; null when not muted.
        private static uint? mutedVolume = null;

        public static void beep(int frequency, int ms)
        {
            Beep(frequency, ms);
        }

        public static void play(string name)
        {
            switch (name.ToLower())
            {
                case "asterisk":
                    SystemSounds.Asterisk.Play();
                    break;
                case "beep":
                    SystemSounds.Beep.Play();
                    break;
                case "exclamation":
                    SystemSounds.Exclamation.Play();
                    break;
                case "hand":
                    SystemSounds.Hand.Play();
                    break;
                case "question":
                    SystemSounds.Question.Play();
                    break;
                default:
                    Logger.Error(typeof(Sounds), "unknown system sound[" + name + "]");
                    break;
            }
        }

        /// <summary>
        /// The current volume in percent, the louder of the two channels.
        /// </summary>
        private static int getVolume()
        {
            return toPercent(readVolume());
        }

        /// <summary>
        /// Sets both channels; the percent is kept within 0–100.
        /// </summary>
        public static void setVolume(int percent)
        {
            writeVolume(toDevice(percent));
        }

        public static void volumeUp()
        {
            setVolume(getVolume() + STEP);
        }

        public static void volumeDown()
        {
            setVolume(getVolume() - STEP);
        }

        public static void muteOn()
        {
            uint volume = readVolume();
            // A second muteOn keeps the volume remembered by the first instead of the 0.
            if (null == mutedVolume || 0 != volume)
            {
                mutedVolume = volume;
            }
            writeVolume(0);
        }

        public static void muteOff()
        {
            if (null == mutedVolume) return;
            writeVolume(mutedVolume.Value);
            mutedVolume = null;
        }

        private static uint readVolume()
        {
            uint volume;
            int res = waveOutGetVolume(IntPtr.Zero, out volume);
            if (0 != res)
            {
                throw new InvalidOperationException("waveOutGetVolume failed: " + res);
            }
            return volume;
        }

        private static void writeVolume(uint volume)
        {
            int res = waveOutSetVolume(IntPtr.Zero, volume);
            if (0 != res)
            {
                throw new InvalidOperationException("waveOutSetVolume failed: " + res);
            }
            Logger.Debug(typeof(Sounds), "volume " + toPercent(volume) + "%");
        }

        private static int toPercent(uint volume)
        {
            uint left = volume & 0xFFFF;
            uint right = volume >> 16;
            return (int)Math.Round(Math.Max(left, right) * 100.0 / 0xFFFF);
        }

        private static uint toDevice(int percent)
        {
            percent = Math.Max(0, Math.Min(100, percent));
            uint channel = (uint)(percent * 0xFFFF / 100);
            return channel | (channel << 16);
        }
    }
}

using System;
using System.Media;
using System.Runtime.InteropServices;

namespace itask
{
    /// <summary>
    /// Beeps, system sounds and the wave output volume. Volumes are percents 0–100; the device
    /// keeps them as 0..0xFFFF a channel (low word left, high word right).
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

        // The volume muteOn replaced, put back by muteOff; -1 when not muted.
        private static int mutedVolume = -1;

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
            }
        }

        public static void setVolume(int percent)
        {
            uint channel = (uint)(Math.Max(0, Math.Min(100, percent)) * 0xFFFF / 100);
            waveOutSetVolume(IntPtr.Zero, channel | (channel << 16));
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
            // A second muteOn keeps the volume the first one remembered.
            if (mutedVolume < 0) mutedVolume = getVolume();
            setVolume(0);
        }

        public static void muteOff()
        {
            if (mutedVolume < 0) return;
            setVolume(mutedVolume);
            mutedVolume = -1;
        }

        // The volume in percent, read from the left channel.
        private static int getVolume()
        {
            uint volume;
            waveOutGetVolume(IntPtr.Zero, out volume);
            return (int)Math.Round((volume & 0xFFFF) * 100.0 / 0xFFFF);
        }
    }
}

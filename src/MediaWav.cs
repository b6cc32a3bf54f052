using System.Media;
using System.Timers;

namespace itask
{
    internal class MediaWav
    {
        private static SoundPlayer player = new SoundPlayer();

        public static void play(string file)
        {
            // Stopping first ends any current sound before the location changes.
            stop();
            player.SoundLocation = file;
            resume();
        }

        public static void pause()
        {
            // SoundPlayer cannot pause, so this stops playback and resume starts it over from the
            // beginning.
            player.Stop();
        }

        public static void resume()
        {
            player.Play();
        }

        public static void stop()
        {
            player.Stop();
        }

    }
}

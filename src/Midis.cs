/*
 * Holds one MediaMidi instance shared by all the static methods and creates it lazily in init,
 * which every method calls first. play stops current playback, sets the program and the score
 * fields, then starts through resume. All exceptions are swallowed, so a failed call has no
 * visible effect.
 */
using itask.midi;

namespace itask {
    class Midis {
        private static MediaMidi midi;

        private static void init() {
            if( null == midi ) {
                midi = new MediaMidi();
            }
        }

        /// <summary>
        /// If setting a field throws, the remaining fields and resume are skipped; resume catches
        /// its own errors, so a failed start is not reported either.
        /// </summary>
        public static void play( int program, string beat, int beatsPerMinute, string mode, string score ) {
            try {
                init();
                stop();
                midi.ChangeProgram( program );
                midi.MusicScore.Beat = beat;
                midi.MusicScore.BeatsPerMinute = beatsPerMinute;
                midi.MusicScore.Mode = mode;
                midi.MusicScore.Score = score;
                resume();
            } catch { }
        }

        public static void pause() {
            try {
                init();
                midi.Pause();
            } catch { }
        }

        public static void resume() {
            try {
                init();
                midi.Play();
            } catch { }
        }

        public static void stop() {
            try {
                init();
                midi.Stop();
            } catch { }
        }

        public static void close() {
            try {
                init();
                midi.Close();
            } catch { }
        }
    }
}

/*
 * Plays a file through MediaMp3 or MediaWav, chosen by its extension, and sends later pause,
 * resume, stop and timing calls to whichever backend started last. The static lastMediaType names
 * that backend. stop clears it, so before any play or after a stop the other calls do nothing, and
 * length and current return 0. currentFile keeps the path from the last play call.
 */
using System;
using System.IO;

namespace itask
{
    class Medias
    {
        static String lastMediaType = null;
        static String currentFile = "";

        public static String getCurrentFile()
        {
            return Medias.currentFile;
        }

        public static void play(String file)
        {
            // currentFile is set before the extension is checked, so an unsupported file such as
            // "a.ogg" is still returned by getCurrentFile even though nothing plays.
            Medias.currentFile = file;
            // The previous backend is halted and lastMediaType cleared before the new file starts.
            // For an unsupported extension no case matches, so lastMediaType stays null.
            stop();
            // Lower-casing makes the match case-insensitive, so "SONG.MP3" plays through MediaMp3.
            String extension = Path.GetExtension(file).ToLower();
            switch (extension)
            {
                case ".mp3":
                    lastMediaType = "mp3";
                    MediaMp3.play(file);
                    break;
                case ".wav":
                    lastMediaType = "wav";
                    MediaWav.play(file);
                    break;
            }
        }

        public static void pause()
        {
            if (null == lastMediaType) return;
            switch (lastMediaType)
            {
                case "mp3":
                    MediaMp3.pause();
                    break;
                case "wav":
                    MediaWav.pause();
                    break;
            }
        }

        //媒体时长
        public static int length()
        {
            if (null == lastMediaType) return 0;
            switch (lastMediaType)
            {
                case "mp3":
                    return MediaMp3.length();
                case "wav":
                    // A wav reports 0 for length and position, the same as when nothing is
                    // playing.
                    return 0;
            }
            return 0;
        }
        //媒体当前播放时间
        public static int current()
        {
            if (null == lastMediaType) return 0;
            switch (lastMediaType)
            {
                case "mp3":
                    return MediaMp3.current();
                case "wav":
                    return 0;
            }
            return 0;
        }

        public static void resume()
        {
            if (null == lastMediaType) return;
            switch (lastMediaType)
            {
                case "mp3":
                    MediaMp3.resume();
                    break;
                case "wav":
                    MediaWav.resume();
                    break;
            }
        }

        public static void stop()
        {
            if (null == lastMediaType) return;
            switch (lastMediaType)
            {
                case "mp3":
                    MediaMp3.stop();
                    break;
                case "wav":
                    MediaWav.stop();
                    break;
            }
            // Clearing the type makes a second stop, and any later pause, resume or timing call, a
            // no-op until the next play.
            lastMediaType = null;
        }
    }
}

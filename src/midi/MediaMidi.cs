using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace itask.midi
{
    /// <summary>
    /// Plays a MusicScore on MIDI output device 0, channel 1, on a background thread. Play goes on
    /// from the note where Pause left off; Stop goes back to the first note.
    /// </summary>
    public class MediaMidi
    {
        [DllImport("winmm")]
        private static extern int midiOutOpen(out IntPtr lphMidiOut, int uDeviceID, IntPtr dwCallback, IntPtr dwInstance, int dwFlags);

        [DllImport("winmm")]
        private static extern int midiOutShortMsg(IntPtr hMidiOut, int dwMsg);

        [DllImport("winmm")]
        private static extern int midiOutReset(IntPtr hMidiOut);

        [DllImport("winmm")]
        private static extern int midiOutClose(IntPtr hMidiOut);

        private const int NOTE_ON = 0x90;
        private const int NOTE_OFF = 0x80;
        private const int PROGRAM_CHANGE = 0xC0;
        private const int VELOCITY = 80;
        // The first note of a bar.
        private const int VELOCITY_ACCENT = 110;

        private MusicScore musicScore = new MusicScore();
        private IntPtr handle = IntPtr.Zero;
        private Thread thread;
        // Guards running, which the playing thread waits on, so Pause and Stop wake it at once.
        private readonly object sync = new object();
        private bool running = false;
        private int position = 0;

        public MusicScore MusicScore
        {
            get { return musicScore; }
            set { musicScore = value; }
        }

        /// <summary>
        /// The index of the next note to play.
        /// </summary>
        public int Position
        {
            get { return position; }
        }

        public void ChangeProgram(int program)
        {
            open();
            midiOutShortMsg(handle, PROGRAM_CHANGE | (program << 8));
        }

        /// <summary>
        /// The score, tempo and beat are read here, so a bad one throws to the caller and nothing
        /// plays.
        /// </summary>
        public void Play()
        {
            List<Note> notes = musicScore.Notes;
            int beatsPerBar = musicScore.BeatsPerBar;
            if (musicScore.BeatsPerMinute <= 0) throw new ArgumentOutOfRangeException("BeatsPerMinute");
            double msPerBeat = 60000.0 / musicScore.BeatsPerMinute;
            halt();
            open();
            running = true;
            thread = new Thread(() => run(notes, msPerBeat, beatsPerBar));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Pause()
        {
            halt();
        }

        public void Stop()
        {
            halt();
            position = 0;
            if (IntPtr.Zero != handle) midiOutReset(handle);
        }

        public void Close()
        {
            Stop();
            if (IntPtr.Zero == handle) return;
            midiOutClose(handle);
            handle = IntPtr.Zero;
        }

        // Ends the playing thread, if any, and waits for it; the position stays.
        private void halt()
        {
            lock (sync)
            {
                running = false;
                Monitor.PulseAll(sync);
            }
            if (null != thread)
            {
                thread.Join();
                thread = null;
            }
        }

        private void open()
        {
            if (IntPtr.Zero != handle) return;
            int res = midiOutOpen(out handle, 0, IntPtr.Zero, IntPtr.Zero, 0);
            if (0 != res) throw new InvalidOperationException("midiOutOpen failed: " + res);
        }

        private void run(List<Note> notes, double msPerBeat, int beatsPerBar)
        {
            double beat = 0;
            for (int i = 0; i < position && i < notes.Count; i++) beat += notes[i].iDur;
            for (; position < notes.Count; position++)
            {
                Note note = notes[position];
                bool rest = Octave.Z == note.iNote;
                int velocity = (Math.Abs(beat % beatsPerBar) < 1e-6) ? VELOCITY_ACCENT : VELOCITY;
                if (!rest) midiOutShortMsg(handle, NOTE_ON | (note.line << 8) | (velocity << 16));
                bool done;
                lock (sync)
                {
                    DateTime end = DateTime.UtcNow.AddMilliseconds(note.iDur * msPerBeat);
                    while (running && DateTime.UtcNow < end)
                    {
                        Monitor.Wait(sync, end - DateTime.UtcNow);
                    }
                    done = running;
                }
                if (!rest) midiOutShortMsg(handle, NOTE_OFF | (note.line << 8));
                // A note cut short by Pause is played again in full by the next Play.
                if (!done) return;
                beat += note.iDur;
            }
            // At the end the next Play starts over.
            position = 0;
            running = false;
        }
    }

    /// <summary>
    /// A tune in numbered notation. Score tokens are separated by spaces and bar lines "|" are
    /// ignored: a digit 1–7 is that degree of the Mode's major scale and 0 a rest; each ' after it
    /// raises it an octave and each , lowers it one; each - adds a beat, each _ halves the length.
    /// E.g. "5'-" is the upper 5 held two beats, "1_" half a beat.
    /// </summary>
    public class MusicScore
    {
        private static readonly Octave[] DEGREES = { Octave.Z, Octave.C, Octave.D, Octave.E, Octave.F, Octave.G, Octave.A, Octave.B };

        private string beat = "4/4";
        private string mode = "C";
        private string score = "";

        /// <summary>
        /// "n/d": n beats a bar.
        /// </summary>
        public string Beat
        {
            get { return beat; }
            set { beat = value; }
        }

        internal int BeatsPerBar
        {
            get { return int.Parse(beat.Split('/')[0]); }
        }

        public int BeatsPerMinute { get; set; } = 120;

        /// <summary>
        /// The key: a MusicMode name (C, D, E, F, G, A, B).
        /// </summary>
        public string Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public string Score
        {
            get { return score; }
            set { score = value; }
        }

        /// <summary>
        /// The notes of the score in the mode, in order; a rest has line -1.
        /// </summary>
        public List<Note> Notes
        {
            get
            {
                int tonic = (int)(MusicMode)Enum.Parse(typeof(MusicMode), mode, true);
                List<Note> notes = new List<Note>();
                foreach (string part in score.Split(new char[] { ' ', '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Note note = new Note();
                    note.iNote = DEGREES[int.Parse(part.Substring(0, 1))];
                    int octaves = 0, dashes = 0, halves = 0;
                    foreach (char c in part.Substring(1))
                    {
                        if ('\'' == c) octaves++;
                        else if (',' == c) octaves--;
                        else if ('-' == c) dashes++;
                        else if ('_' == c) halves++;
                    }
                    note.iDur = (float)((1 + dashes) / Math.Pow(2, halves));
                    note.line = (Octave.Z == note.iNote) ? -1 : tonic + (int)note.iNote + 12 * octaves;
                    notes.Add(note);
                }
                return notes;
            }
        }
    }
}

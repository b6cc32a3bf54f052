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

        // control serializes the public calls; sync guards running and position, which the
        // playing thread shares, and wakes that thread when running turns false.
        private readonly object control = new object();
        private readonly object sync = new object();
        private bool running = false;
        private int position = 0;

        public MusicScore MusicScore
        {
            get { return musicScore; }
            set { musicScore = value; }
        }

        /// <summary>
        /// Sets the instrument (General MIDI program 0–127).
        /// </summary>
        public void ChangeProgram(int program)
        {
            lock (control)
            {
                open();
                send(PROGRAM_CHANGE | ((program & 0x7F) << 8));
            }
        }

        public void Play()
        {
            lock (control)
            {
                bool playing;
                lock (sync)
                {
                    playing = running;
                }
                if (playing && null != thread && thread.IsAlive) return;
                // A thread that is not running any more is ending; let it end first.
                if (null != thread)
                {
                    thread.Join();
                    thread = null;
                }
                List<Note> notes = musicScore.Notes;
                double msPerBeat = 60000.0 / musicScore.BeatsPerMinute;
                int beatsPerBar = musicScore.BeatsPerBar;
                open();
                lock (sync)
                {
                    if (position >= notes.Count) position = 0;
                    running = true;
                }
                IntPtr h = handle;
                thread = new Thread(() => run(h, notes, msPerBeat, beatsPerBar));
                thread.IsBackground = true;
                thread.Name = "itask midi";
                thread.Start();
            }
        }

        public void Pause()
        {
            lock (control)
            {
                halt();
            }
        }

        public void Stop()
        {
            lock (control)
            {
                halt();
                lock (sync)
                {
                    position = 0;
                }
                if (IntPtr.Zero != handle) midiOutReset(handle);
            }
        }

        public void Close()
        {
            lock (control)
            {
                halt();
                lock (sync)
                {
                    position = 0;
                }
                if (IntPtr.Zero == handle) return;
                midiOutReset(handle);
                midiOutClose(handle);
                handle = IntPtr.Zero;
            }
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
            IntPtr h;
            int res = midiOutOpen(out h, 0, IntPtr.Zero, IntPtr.Zero, 0);
            if (0 != res)
            {
                Logger.Error(typeof(MediaMidi), "midiOutOpen failed: " + res);
                throw new InvalidOperationException("midiOutOpen failed: " + res);
            }
            handle = h;
        }

        private void send(int msg)
        {
            midiOutShortMsg(handle, msg);
        }

        private void run(IntPtr h, List<Note> notes, double msPerBeat, int beatsPerBar)
        {
            try
            {
                // The beat each note starts on, to find the first note of each bar.
                double[] starts = new double[notes.Count];
                double beat = 0;
                for (int i = 0; i < notes.Count; i++)
                {
                    starts[i] = beat;
                    beat += notes[i].iDur;
                }
                while (true)
                {
                    int i;
                    lock (sync)
                    {
                        if (!running) return;
                        i = position;
                        if (i >= notes.Count)
                        {
                            // At the end the next Play starts over.
                            position = 0;
                            running = false;
                            return;
                        }
                    }
                    Note note = notes[i];
                    bool rest = Octave.Z == note.iNote;
                    double inBar = starts[i] % beatsPerBar;
                    bool accent = inBar < 1e-6 || beatsPerBar - inBar < 1e-6;
                    if (!rest)
                    {
                        midiOutShortMsg(h, NOTE_ON | (note.line << 8) | ((accent ? VELOCITY_ACCENT : VELOCITY) << 16));
                    }
                    bool finished;
                    lock (sync)
                    {
                        DateTime end = DateTime.UtcNow.AddMilliseconds(note.iDur * msPerBeat);
                        while (running)
                        {
                            int left = (int)Math.Ceiling((end - DateTime.UtcNow).TotalMilliseconds);
                            if (left <= 0) break;
                            Monitor.Wait(sync, left);
                        }
                        finished = running;
                        // A note cut short by Pause is played again in full by the next Play.
                        if (finished) position = i + 1;
                    }
                    if (!rest)
                    {
                        midiOutShortMsg(h, NOTE_OFF | (note.line << 8));
                    }
                    if (!finished) return;
                }
            }
            catch (Exception e)
            {
                Logger.Error(typeof(MediaMidi), "midi play failed", e);
                lock (sync)
                {
                    running = false;
                }
            }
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
        private string beat = "4/4";
        private int beatsPerBar = 4;
        private int beatsPerMinute = 120;
        private string mode = "C";
        private string score = "";
        private List<Note> notes = new List<Note>();

        /// <summary>
        /// "n/d": n beats a bar. Only n is used; a beat is one unit of the score.
        /// </summary>
        public string Beat
        {
            get { return beat; }
            set
            {
                string[] parts = (value ?? "").Split('/');
                int n, d;
                if (2 != parts.Length || !int.TryParse(parts[0].Trim(), out n) || !int.TryParse(parts[1].Trim(), out d) || n <= 0 || d <= 0)
                {
                    throw new FormatException("beat[" + value + "] is not n/d");
                }
                beat = value;
                beatsPerBar = n;
            }
        }

        internal int BeatsPerBar
        {
            get { return beatsPerBar; }
        }

        public int BeatsPerMinute
        {
            get { return beatsPerMinute; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("BeatsPerMinute", value, "must be positive");
                }
                beatsPerMinute = value;
            }
        }

        /// <summary>
        /// The key: a MusicMode name (C, D, E, F, G, A, B), any case. Changing it moves the notes.
        /// </summary>
        public string Mode
        {
            get { return mode; }
            set
            {
                MusicMode tonic = parseMode(value);
                notes = parse(score, tonic);
                mode = tonic.ToString();
            }
        }

        /// <summary>
        /// Setting a score that does not parse throws and leaves no notes.
        /// </summary>
        public string Score
        {
            get { return score; }
            set
            {
                score = value ?? "";
                notes = new List<Note>();
                notes = parse(score, parseMode(mode));
            }
        }

        /// <summary>
        /// The parsed notes, a copy, in order.
        /// </summary>
        public List<Note> Notes
        {
            get { return new List<Note>(notes); }
        }

        private static MusicMode parseMode(string text)
        {
            foreach (string name in Enum.GetNames(typeof(MusicMode)))
            {
                if (name.Equals((text ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return (MusicMode)Enum.Parse(typeof(MusicMode), name);
                }
            }
            throw new FormatException("unknown music mode[" + text + "]");
        }

        private static readonly Octave[] DEGREES = { Octave.Z, Octave.C, Octave.D, Octave.E, Octave.F, Octave.G, Octave.A, Octave.B };

        private static List<Note> parse(string score, MusicMode tonic)
        {
            List<Note> res = new List<Note>();
            foreach (string part in score.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string token = part.Replace("|", "");
                if (0 == token.Length) continue;
                char digit = token[0];
                if (digit < '0' || digit > '7')
                {
                    throw new FormatException("bad note[" + part + "]");
                }
                int octaves = 0;
                int dashes = 0;
                int halves = 0;
                for (int i = 1; i < token.Length; i++)
                {
                    switch (token[i])
                    {
                        case '\'':
                            octaves++;
                            break;
                        case ',':
                            octaves--;
                            break;
                        case '-':
                            dashes++;
                            break;
                        case '_':
                            halves++;
                            break;
                        default:
                            throw new FormatException("bad note[" + part + "]");
                    }
                }
                Note note = new Note();
                note.iNote = DEGREES[digit - '0'];
                note.iDur = (float)((1 + dashes) / Math.Pow(2, halves));
                // A rest sounds no key; its line is -1.
                note.line = Octave.Z == note.iNote ? -1 : (int)tonic + (int)note.iNote + 12 * octaves;
                if (note.line > 127 || (Octave.Z != note.iNote && note.line < 0))
                {
                    throw new FormatException("note[" + part + "] is out of the MIDI range");
                }
                res.Add(note);
            }
            return res;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using itask.midi;
using Xunit;
using static itask.Tests.Project;

namespace itask.Tests
{
    /// <summary>
    /// Issue 3: the steps and monitors that reach the native stand-ins (stubs/native) and cmd.exe.
    /// </summary>
    public class NativeTests
    {
        // State that only the stand-in keeps, read through the DllImports the program uses.
        [DllImport("winmm")] static extern int waveOutGetVolume(IntPtr hwo, out uint volume);
        /// <summary>
        /// Used below to check that the MP3 alias no longer exists after STOP.
        /// </summary>
        [DllImport("winmm")] static extern int mciSendString(string command, StringBuilder ret, int size, IntPtr callback);

        /// <summary>
        /// A new, uniquely named temp folder on each call, so tests never see each other's files.
        /// </summary>
        static string dir()
        {
            string d = Path.Combine(Path.GetTempPath(), "itask-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>
        /// startPosition Manual keeps the given left and top, which WindowsAreFoundReadAndChanged
        /// reads back as 20 and 40.
        /// </summary>
        static string scene(string name, string title, int left, string units = "", string props = "") =>
            "<scene><name>" + name + "</name><props><prop name=\"startPosition\">Manual</prop><prop name=\"left\">" + left + "</prop><prop name=\"top\">40</prop><prop name=\"width\">200</prop><prop name=\"height\">120</prop><prop name=\"text\">" + title + "</prop>" + props + "</props><units>" + units + "</units></scene>";

        /// <summary>
        /// Each step runs as a task with a fresh name.
        /// </summary>
        static bool step(params string[] actions) => run(task("step" + Guid.NewGuid().ToString("N"), actions));

        // The globals, joined by spaces.
        static string g(params string[] names) => string.Join(" ", names.Select(Globals.getGlobal));

        /// <summary>
        /// Polls for up to 3 seconds, pumping window messages between checks. After the deadline it
        /// returns the last check, so a timeout gives false.
        /// </summary>
        static bool until(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(3); !done() && DateTime.Now < end;) pump(20);
            return done();
        }

        /// <summary>
        /// Reads a private instance field. A wrong name makes GetField return null and this throws
        /// NullReferenceException.
        /// </summary>
        static T field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        [Fact]
        public void FileDestroyLeavesAFileInUseAndAMissingOne()
        {
            string d = dir(), busy = d + "/busy", free = d + "/free.txt";
            File.WriteAllText(free, "x");
            // The stand-in's _lopen is open(2): "in use" is "cannot be opened read-write". Linux
            // has no share locks (FileShare.None does not stop open), but a running program's file
            // cannot be opened for writing (ETXTBSY), like a running .exe on Windows.
            File.Copy("/bin/sleep", busy);
            Process p = Process.Start(busy, "30");
            // Waits until the copied program is running, when its file can no longer be opened
            // read-write.
            Assert.True(until(() => { try { File.Open(busy, FileMode.Open, FileAccess.ReadWrite).Dispose(); return false; } catch (IOException) { return true; } }));
            // All three destroys succeed. The file in use and the path under a missing folder do
            // not fail the step.
            Assert.True(step("FILE DESTROY|" + busy, "FILE DESTROY|" + free, "FILE DESTROY|" + d + "/gone/missing"));
            Assert.True(File.Exists(busy));
            Assert.False(File.Exists(free));
            p.Kill();
            p.WaitForExit();
            // Once the process has exited, the same step removes the file.
            Assert.True(step("FILE DESTROY|" + busy));
            Assert.False(File.Exists(busy));
        }

        [Fact]
        public void CommandsRunThroughCmdExe()
        {
            string d = dir();
            Globals.setGlobal("C_ARG", "two");
            Assert.True(step("CMD LOAD|C_LOAD|echo one", "CMD WAIT|C_WAIT|echo ${C_ARG} && echo three"));
            // The space comes from g's join. C_LOAD is "one\n" and C_WAIT is "two\nthree\n", with
            // ${C_ARG} expanded before cmd runs.
            Assert.Equal("one\n two\nthree\n", g("C_LOAD", "C_WAIT"));
            // Error output past the pipe's buffer is drained, so the command ends.
            System.Threading.Tasks.Task<string> loud = System.Threading.Tasks.Task.Run(() => Apps.cmd("head -c 100000 /dev/zero >&2; echo done"));
            Assert.True(loud.Wait(10000));
            Assert.Equal("done\n", loud.Result);
            // PLAY does not wait for the command.
            Assert.True(step("CMD PLAY|sleep 0.3; echo bg > " + d + "/bg"));
            // Checked at once: the command still has about 0.3 s to sleep.
            Assert.False(File.Exists(d + "/bg"));
            Assert.True(until(() => File.Exists(d + "/bg") && File.ReadAllText(d + "/bg") == "bg\n"));
        }

        [Fact]
        public void ScreenIsLockedAndItsColourRead()
        {
            load("", "", scene("scColor", "itask colour", 300, "", "<prop name=\"backColor\">#336699</prop>"), task("scShow", "SCENE CREATE|scColor", "SCENE SHOW|scColor"));
            Assert.True(Tasks.performTask("scShow"));
            pump(300);
            Form f = Application.OpenForms["scColor"];
            // The point is 30 pixels inside the form, where the back colour shows. It reads back
            // in the "#" form it was set in.
            Assert.True(step("SCREEN LOCK", "SCREEN READ|color|SC_C|" + (f.Left + 30) + "|" + (f.Top + 30)));
            Assert.Equal("#336699", g("SC_C"));
            Forms.destroyScene("scColor");
        }

        [Fact]
        public void WindowsAreFoundReadAndChanged()
        {
            load("", "", scene("wA", "itask A", 20) + scene("wB", "itask B", 260), task("wShow", "SCENE CREATE|wA", "SCENE SHOW|wA", "SCENE CREATE|wB", "SCENE SHOW|wB"));
            Assert.True(Tasks.performTask("wShow"));
            pump(200);
            Form a = Application.OpenForms["wA"], b = Application.OpenForms["wB"];
            Size size = a.ClientSize;
            Assert.True(step("WINDOW SELECT|W_A||itask A", "WINDOW SELECT|W_B||itask B", "WINDOW LIST|W_LIST", "WINDOW READ|W_T|${W_A}|text", "WINDOW READ|W_L|${W_A}|left",
                "WINDOW READ|W_TOP|${W_A}|top", "WINDOW READ|W_W|${W_A}|width", "WINDOW READ|W_H|${W_A}|height", "WINDOW READ|W_V|${W_A}|visible"));
            Assert.Equal(a.Handle + " " + b.Handle, g("W_A", "W_B"));
            Assert.Contains(g("W_B"), g("W_LIST").Split('\n'));
            // Width and height are the client size. Left and top are the form's position.
            Assert.Equal("itask A 20 40 " + size.Width + " " + size.Height + " true", g("W_T", "W_L", "W_TOP", "W_W", "W_H", "W_V"));

            Assert.True(step("WINDOW WRITE|${W_A}|windowState|Maximized"));
            // Maximized fills the primary screen's bounds and moves the window to the left edge.
            Assert.True(until(() => a.ClientSize == Screen.PrimaryScreen.Bounds.Size && a.Left == 0));
            Assert.True(step("WINDOW WRITE|${W_A}|windowState|Normal"));
            Assert.True(until(() => a.ClientSize == size && a.Left == 20));
            // Minimized and Hide both make the window invisible and drop it from WINDOW LIST.
            // Normal shows it again and makes it the foreground window.
            foreach (string state in new[] { "Minimized", "Hide" })
            {
                Assert.True(step("WINDOW WRITE|${W_A}|windowState|" + state, "WINDOW READ|W_V|${W_A}|visible", "WINDOW LIST|W_LIST"));
                Assert.Equal("false", g("W_V"));
                Assert.DoesNotContain(g("W_A"), g("W_LIST").Split('\n'));
                Assert.True(step("WINDOW WRITE|${W_A}|windowState|Normal", "WINDOW READ|W_V|${W_A}|visible", "WINDOW GET|W_FG"));
                Assert.Equal("true " + g("W_A"), g("W_V", "W_FG"));
            }
            Assert.True(step("WINDOW WRITE|${W_B}|active", "WINDOW GET|W_FG"));
            Assert.Equal(g("W_B"), g("W_FG"));
            Assert.True(step("WINDOW WRITE|${W_A}|bringToFront", "WINDOW LIST|W_LIST", "WINDOW GET|W_FG"));
            // After bringToFront the window is first in WINDOW LIST and in the foreground.
            Assert.Equal(g("W_A") + " " + g("W_A"), g("W_LIST").Split('\n')[0] + " " + g("W_FG"));
            // With 50|65536 the window ends hidden. With 0|131072 it is shown again and in the
            // foreground.
            Assert.True(step("WINDOW PLAY|${W_B}|50|65536", "WINDOW READ|W_V|${W_B}|visible"));
            Assert.Equal("false", g("W_V"));
            Assert.True(step("WINDOW PLAY|${W_B}|0|131072", "WINDOW READ|W_V|${W_B}|visible", "WINDOW GET|W_FG"));
            Assert.Equal("true " + g("W_B"), g("W_V", "W_FG"));
            Forms.destroyScene("wA");
            Forms.destroyScene("wB");
        }

        [Fact]
        public void MouseButtonsAndWheelReachASceneButton()
        {
            load("", "", scene("mScene", "itask mouse", 80, "<unit type=\"BUTTON\"><name>btn</name><props><prop name=\"width\">120</prop><prop name=\"height\">60</prop><prop name=\"click\">mClick</prop></props></unit>"),
                task("mShow", "SCENE CREATE|mScene", "SCENE SHOW|mScene") + task("mClick", "GLOBAL ADD|M_CLICKS|1"));
            Assert.True(Tasks.performTask("mShow"));
            pump(200);
            Control btn = Application.OpenForms["mScene"].Controls.Find("btn", true)[0];
            List<string> seen = new List<string>();
            btn.MouseDown += (s, e) => seen.Add("down " + e.Button);
            btn.MouseUp += (s, e) => seen.Add("up " + e.Button);
            btn.MouseWheel += (s, e) => seen.Add("wheel " + e.Delta);
            Point p = btn.PointToScreen(new Point(60, 30));
            Globals.setGlobal("M_CLICKS", "0");
            // (60, 30) is the centre of the 120×60 button.
            Assert.True(step("MOUSE MOVE|" + p.X + "|" + p.Y, "MOUSE CLICK"));
            Assert.True(until(() => "1" == g("M_CLICKS")));
            // DOWN and UP together count as one click, and CLICK as another, so the count goes 1 →
            // 3.
            Assert.True(step("MOUSE_LEFT DOWN", "MOUSE_LEFT UP", "MOUSE_LEFT CLICK"));
            Assert.True(until(() => "3" == g("M_CLICKS")));
            seen.Clear();
            Assert.True(step("MOUSE_RIGHT DOWN", "MOUSE_RIGHT UP", "MOUSE_RIGHT CLICK", "MOUSE_MIDDLE DOWN", "MOUSE_MIDDLE UP", "MOUSE_MIDDLE CLICK",
                "MOUSE_WHEEL FORWARD", "MOUSE_WHEEL BACK", "MOUSE_WHEEL UP", "MOUSE_WHEEL DOWN", "MOUSE_WHEEL CLICK"));
            string right = "down Right,up Right,", middle = "down Middle,up Middle,", wheel = "wheel 120,wheel -120,";
            // Each CLICK shows as a down/up pair. FORWARD and UP give +120, BACK and DOWN give
            // −120, and a wheel CLICK is a middle down/up. The trailing "," lets each pair end in
            // ",". On failure the message lists what was seen.
            Assert.True(until(() => string.Join(",", seen) + "," == right + right + middle + middle + wheel + wheel + middle), string.Join(",", seen));
            // Right and middle clicks do not run the click task.
            Assert.Equal("3", g("M_CLICKS"));
            Forms.destroyScene("mScene");
        }

        static uint volume(params string[] actions)
        {
            Assert.True(step(actions));
            // 0 means success. The value holds one 16-bit level per channel.
            Assert.Equal(0, waveOutGetVolume(IntPtr.Zero, out uint v));
            return v;
        }

        [Fact]
        public void SoundSetsTheVolumeTheDeviceKeeps()
        {
            // 50% of 0xFFFF is 0x7FFF per channel. ADD steps up 10% to 60% (0x9999), and two MINUS
            // steps bring it to 40% (0x6666).
            Assert.Equal(0x7FFF7FFFu, volume("SOUND WRITE|50"));
            Assert.Equal(0x99999999u, volume("SOUND ADD"));
            Assert.Equal(0x66666666u, volume("SOUND MINUS", "SOUND MINUS"));
            // A second CLOSE stays at 0 and keeps the earlier level, which OPEN restores as
            // 0x6666.
            Assert.Equal(0u, volume("SOUND CLOSE", "SOUND CLOSE"));
            Assert.Equal(0x66666666u, volume("SOUND OPEN"));
            // 150% stops at full volume. BEEP and PLAY leave the volume as it is.
            Assert.Equal(0xFFFFFFFFu, volume("SOUND WRITE|150", "SOUND BEEP|440|20", "SOUND PLAY|asterisk"));
        }

        [Fact]
        public void Mp3IsPlayedPausedResumedAndStopped()
        {
            // 100 MPEG-1 Layer III frames, 128 kbit/s, 44.1 kHz: 417 bytes and 1152 samples each,
            // 100 * 1152 / 44.1 = 2612 ms.
            string mp3 = dir() + "/tune.mp3";
            byte[] data = new byte[100 * 417];
            for (int i = 0; i < data.Length; i += 417)
            {
                // Each 417-byte block starts with a frame header. The rest is zero.
                data[i] = 0xFF; data[i + 1] = 0xFB; data[i + 2] = 0x90;
            }
            File.WriteAllBytes(mp3, data);
            Assert.True(step("MEDIA PLAY|" + mp3, "MEDIA READ|M_FILE|file", "MEDIA READ|M_LEN|length"));
            Assert.Equal(mp3 + " 2612", g("M_FILE", "M_LEN"));
            Thread.Sleep(200);
            Assert.True(step("MEDIA PAUSE", "MEDIA READ|M_C1|current"));
            int paused = int.Parse(g("M_C1"));
            // Position is in milliseconds. The range is loose because of timing.
            Assert.InRange(paused, 200, 2000);
            Thread.Sleep(150);
            Assert.True(step("MEDIA READ|M_C2|current", "MEDIA RESUME"));
            // The position holds still while paused.
            Assert.Equal(paused, int.Parse(g("M_C2")));
            Thread.Sleep(150);
            Assert.True(step("MEDIA READ|M_C3|current", "MEDIA STOP", "MEDIA READ|M_C4|current"));
            Assert.InRange(int.Parse(g("M_C3")), paused + 150, 2612);
            // STOP sets the position back to 0.
            Assert.Equal("0", g("M_C4"));
            // Stopped and closed: the alias is gone.
            Assert.NotEqual(0, mciSendString("status itask_mp3 mode", new StringBuilder(32), 32, IntPtr.Zero));
        }

        [Fact]
        public void MidiPlaysPausesResumesStopsAndClosesWithTheMainWindow()
        {
            // 600 beats a minute: 100 ms a note.
            Assert.True(step("MIDI PLAY|5|3/4|600|G|1 2 3 4 5 6 7 1' 1' 7 6 5 4 3 2 1"));
            // The player is a private static field of Midis.
            MediaMidi midi = (MediaMidi)typeof(Midis).GetField("midi", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            MusicScore score = midi.MusicScore;
            // "1'" counts as one note, so there are 16.
            Assert.Equal("3/4 600 G 16", score.Beat + " " + score.BeatsPerMinute + " " + score.Mode + " " + score.Notes.Count);
            Assert.True(field<bool>(midi, "running"));
            Thread.Sleep(250);
            Assert.True(step("MIDI PAUSE"));
            Assert.False(field<bool>(midi, "running"));
            int at = midi.Position;
            // At 100 ms a note, about 250 ms of play. The range is loose.
            Assert.InRange(at, 1, 12);
            Thread.Sleep(150);
            Assert.Equal(at, midi.Position);
            Assert.True(step("MIDI RESUME"));
            Assert.True(field<bool>(midi, "running"));
            Thread.Sleep(250);
            Assert.True(midi.Position > at);
            Assert.True(step("MIDI STOP"));
            Assert.Equal("0 False", midi.Position + " " + field<bool>(midi, "running"));
            // STOP keeps the device handle open. Closing a main window releases it.
            Assert.NotEqual(IntPtr.Zero, field<IntPtr>(midi, "handle"));

            // A main window of its own: Project.window stays open for the other tests.
            Context.PROJECT_DIR = dir();
            MainForm main = new MainForm();
            main.Show();
            pump(100);
            main.Close();
            Assert.Equal(IntPtr.Zero, field<IntPtr>(midi, "handle"));
        }

        [Fact]
        public void MidiWithABadTempoOrBeatPlaysNothingAndTheNextPlays()
        {
            MediaMidi midi = null;
            foreach (string bad in new[] { "4/4|0", "three/4|600" })
            {
                // A tempo of 0 or a beat that is not a number still lets the step succeed, but
                // nothing plays.
                Assert.True(step("MIDI PLAY|0|" + bad + "|C|1 2 3"));
                midi = (MediaMidi)typeof(Midis).GetField("midi", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Thread.Sleep(100);
                Assert.Equal("0 False", midi.Position + " " + field<bool>(midi, "running"));
            }
            Assert.True(step("MIDI PLAY|0|4/4|600|C|1 2 3 4 5"));
            // A later valid PLAY still starts after the bad ones.
            Assert.True(until(() => midi.Position > 0));
            Assert.True(step("MIDI STOP"));
        }

        // Files of a fake power supply folder, each "NAME/file=text".
        static void put(string root, params string[] files)
        {
            // Only the text between the first and second "=" is written.
            foreach (string[] f in files.Select(f => f.Split('=')))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(root + "/" + f[0]));
                // Each file ends with a newline.
                File.WriteAllText(root + "/" + f[0], f[1] + "\n");
            }
        }

        [Fact]
        public void MonitorsReadPowerKeysWindowAndMidi()
        {
            string power = dir();
            // online=1 reads as UPS "on". BAT is the capacity.
            put(power, "AC/type=Mains", "AC/online=1", "BAT0/type=Battery", "BAT0/capacity=42", "BAT0/status=Charging");
            Environment.SetEnvironmentVariable("ITASK_POWER_SUPPLY", power);
            try
            {
                load("<monitor>BAT</monitor><monitor>UPS</monitor><monitor>KEYBOARD</monitor><monitor>WINDOW</monitor><monitor>MIDI</monitor>", "",
                    scene("kScene", "itask keys", 500), task("kShow", "SCENE CREATE|kScene", "SCENE SHOW|kScene", "WINDOW SELECT|K_H||itask keys", "WINDOW WRITE|${K_H}|active"));
                Assert.True(Tasks.performTask("kShow"));
                pump(100);
                // The keyboard monitor starts from empty, so KEYBOARD reads "" below.
                Globals.destroyGlobal("KEYBOARD");
                Monitors.tick();
                Assert.Equal("42|on|itask keys|itask silent MIDI out|", string.Join("|", g("BAT"), g("UPS"), g("WINDOW"), g("MIDI"), g("KEYBOARD")));
                // A real key press on the X server: SendKeys (KEY WRITE) under Mono never reaches it.
                Process.Start("xdotool", "key F7").WaitForExit();
                // Ticks until the monitor has seen the key.
                Assert.True(until(() => { Monitors.tick(); return "F7" == g("KEYBOARD"); }));
                // Only these files change. The type files stay.
                put(power, "AC/online=0", "BAT0/capacity=41", "BAT0/status=Discharging");
                Monitors.tick();
                Assert.Equal("41 off", g("BAT", "UPS"));
                Forms.destroyScene("kScene");
            }
            finally
            {
                // Cleared in finally so later tests do not read the fake folder.
                Environment.SetEnvironmentVariable("ITASK_POWER_SUPPLY", null);
            }
        }
    }
}

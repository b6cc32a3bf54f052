using System.IO;
using Xunit;
using static itask.Tests.Project;

namespace itask.Tests
{
    public class FileTests
    {
        private static string temp(string name)
        {
            return Path.Combine(Path.GetTempPath(), "itask-" + System.Guid.NewGuid().ToString("N"), name);
        }

        [Fact]
        public void DirectoriesAreCreatedListedHiddenAndDestroyed()
        {
            string dir = temp("d");
            Assert.True(run(task("dirs",
                "DIR CREATE|" + dir + "/sub",
                "FILE SAVE|" + dir + "/a.txt|x|false|utf-8",
                "DIR LIST|D_LIST|" + dir,
                "DIR HIDE|" + dir + "/sub",
                "DIR SHOW|" + dir + "/sub")));
            Assert.Equal(new[] { Path.Combine(dir, "a.txt"), Path.Combine(dir, "sub") }, sorted(Globals.getGlobal("D_LIST").Split('\n')));
            Assert.False(run(task("dirsNoFlag", "DIR DESTROY|" + dir + "|maybe")));
            Assert.True(run(task("dirsGone", "DIR DESTROY|" + dir + "|true")));
            Assert.False(Directory.Exists(dir));
        }

        private static string[] sorted(string[] a)
        {
            System.Array.Sort(a);
            return a;
        }

        [Fact]
        public void FilesAreSavedReadMovedAndCopied()
        {
            string dir = temp("");
            Directory.CreateDirectory(dir);
            string a = Path.Combine(dir, "notes.tar.txt"), b = Path.Combine(dir, "moved.txt"), c = Path.Combine(dir, "copy.txt");
            Globals.setGlobal("F_BODY", "héllo");
            Assert.True(run(task("files",
                "FILE SAVE|" + a + "|${F_BODY}|false|utf-8",
                "FILE SAVE|" + a + "| again|true|utf-8",
                "FILE EXISTS|F_EX|" + a,
                "FILE LOAD|F_TEXT|" + a + "|utf-8",
                "FILE READ|size|F_SIZE|" + a,
                "FILE READ|SHORT_NAME|F_SHORT|" + a,
                "FILE READ|short_name_no_ext|F_NOEXT|" + a,
                "FILE READ|ext|F_EXT|" + a,
                "FILE READ|directory|F_DIR|" + a,
                "FILE HIDE|" + a,
                "FILE SHOW|" + a,
                "FILE MOVE|F_MOVED|" + a + "|" + b,
                "FILE MOVE|F_MOVED2|" + a + "|" + b,
                "FILE COPY|" + b + "|" + c + "|false")));
            Assert.Equal("true", Globals.getGlobal("F_EX"));
            Assert.Equal("héllo again", Globals.getGlobal("F_TEXT"));
            // 12 bytes of UTF-8 after its 3-byte mark.
            Assert.Equal("15", Globals.getGlobal("F_SIZE"));
            Assert.Equal("notes.tar.txt", Globals.getGlobal("F_SHORT"));
            Assert.Equal("notes.tar", Globals.getGlobal("F_NOEXT"));
            Assert.Equal("txt", Globals.getGlobal("F_EXT"));
            Assert.Equal(dir.TrimEnd('/'), Globals.getGlobal("F_DIR"));
            Assert.Equal("true", Globals.getGlobal("F_MOVED"));
            Assert.Equal("false", Globals.getGlobal("F_MOVED2"));
            Assert.Equal("héllo again", File.ReadAllText(c));
            Assert.False(run(task("copyOver", "FILE COPY|" + b + "|" + c + "|false")));
            Assert.True(run(task("loadMissing", "FILE LOAD|F_NONE|" + a + "|utf-8")));
            Assert.Equal("", Globals.getGlobal("F_NONE"));
        }

        /// <summary>
        /// Under Mono a process of ours is named by the full path of its program.
        /// </summary>
        [Fact]
        public void AppsAreStartedFoundReadAndEnded()
        {
            string app = temp("itaskapp"), sleeper = Path.Combine(Path.GetDirectoryName(app), "itasksleep");
            Directory.CreateDirectory(Path.GetDirectoryName(app));
            File.Copy("/usr/bin/sleep", sleeper);
            File.WriteAllText(app, "#!/bin/sh\nexec " + sleeper + " 30\n");
            System.Diagnostics.Process.Start("chmod", "+x " + app + " " + sleeper).WaitForExit();
            Assert.True(run(task("apps",
                "APP LOAD|" + app,
                "FLOW WAIT|500",
                "APP EXISTS|A_EX|" + sleeper,
                "APP READ|count|A_COUNT",
                "APP READ|id|A_ID|" + sleeper,
                "APP EXIT|=|" + sleeper,
                "FLOW WAIT|500",
                "APP EXISTS|A_EX2|" + sleeper)));
            Assert.Equal("true", Globals.getGlobal("A_EX"));
            Assert.True(int.Parse(Globals.getGlobal("A_COUNT")) > 1);
            Assert.True(int.Parse(Globals.getGlobal("A_ID")) > 0);
            Assert.Equal("false", Globals.getGlobal("A_EX2"));
        }
    }
}

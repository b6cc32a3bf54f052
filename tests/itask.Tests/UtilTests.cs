using System.Drawing;
using itask.midi;
using Xunit;

namespace itask.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// Two numbers are compared as numbers ("10" = "10.0", 9 &lt; 10); anything else is
        /// compared as text. ALL always fits, and an unknown operator such as LIKE never does.
        /// </summary>
        [Theory]
        [InlineData("x", "ALL", "y", true)]
        [InlineData("10", "=", "10.0", true)]
        [InlineData("abc", "!=", "abc", false)]
        [InlineData("9", ">", "10", false)]
        [InlineData("b", ">", "a", true)]
        [InlineData("10", ">=", "10", true)]
        [InlineData("9", "<", "10", true)]
        [InlineData("11", "<=", "10", false)]
        [InlineData("hello world", "CONTAINS", "wor", true)]
        [InlineData("1", "LIKE", "1", false)]
        public void FitComparesNumbersAsNumbersAndTextAsText(string value, string op, string target, bool fits)
        {
            Assert.Equal(fits, Util.fit(value, op, target));
        }

        [Fact]
        public void ValAndRenderFillInNames()
        {
            Globals.setGlobal("U_NAME", "itask");
            // An unset ${name} becomes empty, while $NOPE without braces stays as written.
            Assert.Equal("hi itask, [] $NOPE", Util.val("hi ${U_NAME}, [${U_UNSET}] $NOPE"));
            // render fills in only ${CTX} and leaves other names for later.
            Assert.Equal(Context.CTX + "/a ${U_NAME}", Util.render("${CTX}/a ${U_NAME}"));
        }

        [Fact]
        public void ColorsAndEscapes()
        {
            Assert.Equal(Color.FromArgb(0x33, 0x66, 0x99).ToArgb(), Util.color("#336699").ToArgb());
            Assert.Equal(Color.Red.ToArgb(), Util.color("Red").ToArgb());
            Assert.Equal("<p>中</p>", Util.unicode("\\u003cp>\\u4e2d</p>"));
        }
    }

    public class MusicScoreTests
    {
        [Fact]
        public void ScoreTokensBecomeNotes()
        {
            MusicScore score = new MusicScore();
            score.Mode = "C";
            // In C, 1 is 60. ' raises a note an octave (3' = 64+12 = 76) and , lowers one (5, =
            // 67-12 = 55). - doubles the beat, _ halves it, 0 is a rest of one beat, and | makes
            // no note.
            score.Score = "1 3' | 5, 6- 2_ 0";
            int[] lines = { 60, 76, 55, 69, 62 };
            float[] beats = { 1, 1, 1, 2, 0.5f, 1 };
            for (int i = 0; i < lines.Length; i++)
            {
                Assert.Equal(lines[i], score.Notes[i].line);
            }
            for (int i = 0; i < beats.Length; i++)
            {
                Assert.Equal(beats[i], score.Notes[i].iDur);
            }
            Assert.Equal(Octave.Z, score.Notes[5].iNote);
            // Changing Mode recomputes the notes: in D, 1 becomes 62.
            score.Mode = "D";
            Assert.Equal(62, score.Notes[0].line);
        }
    }
}

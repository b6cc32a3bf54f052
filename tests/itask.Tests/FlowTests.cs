using Xunit;
using static itask.Tests.Project;

namespace itask.Tests
{
    public class FlowTests
    {
        [Fact]
        public void IfSkipsWhenTheConditionDoesNotFit()
        {
            // FLOW IF|global|op|value|n skips the next n actions when the condition does not fit.
            // Here 5 > 10 fails, so the "big" write is skipped, and 5 < 10 holds, so the "small"
            // write runs.
            Assert.True(run(task("flowIf",
                "GLOBAL WRITE|F_N|5",
                "FLOW IF|F_N|>|10|1",
                "GLOBAL WRITE|F_OUT|big",
                "FLOW IF|F_N|<|10|1",
                "GLOBAL WRITE|F_OUT2|small")));
            // A global that was never written reads back as an empty string.
            Assert.Equal("", Globals.getGlobal("F_OUT"));
            Assert.Equal("small", Globals.getGlobal("F_OUT2"));
        }

        [Fact]
        public void GotoAndLabelsLoopUntilReturn()
        {
            // Each pass adds 1. While F_I < 3 the IF skips the RETURN and the GOTO_LABEL loops
            // back. At 3 the RETURN runs, so the last write is never reached.
            Assert.True(run(task("flowLoop",
                "GLOBAL WRITE|F_I|0",
                "top:GLOBAL ADD|F_I|1",
                "FLOW IF|F_I|>=|3|1",
                "FLOW RETURN",
                "FLOW GOTO_LABEL|top",
                "GLOBAL WRITE|F_I|never")));
            Assert.Equal("3", Globals.getGlobal("F_I"));

            // The GOTO lands past action 1, so only that write is skipped.
            Assert.True(run(task("flowGoto",
                "FLOW GOTO|3",
                "GLOBAL WRITE|F_G|skipped",
                "FLOW LABEL|here",
                "GLOBAL WRITE|F_G2|reached")));
            Assert.Equal("", Globals.getGlobal("F_G"));
            Assert.Equal("reached", Globals.getGlobal("F_G2"));
            // Running FLOW LABEL|here stores "here" as the label of its own action, which is index
            // 2 (0-based). The XML gave it no label.
            Assert.Equal("here", Tasks.readAction("flowGoto", 2, "label"));
        }

        [Fact]
        public void AFlowStepThatEndsTheTaskActsInTheSameRun()
        {
            // The GOTO_LABEL is the last action, yet it still loops: 0→1→2→3. At 3 the IF skips
            // the GOTO and the task runs off its end.
            Assert.True(run(task("flowLast",
                "GLOBAL WRITE|F_L|0",
                "top:GLOBAL ADD|F_L|1",
                "FLOW IF|F_L|<|3|1",
                "FLOW GOTO_LABEL|top")));
            Assert.Equal("3", Globals.getGlobal("F_L"));

            // A RETURN as the last action still counts as success. It leaves the task able to run
            // again, so two runs give 0→1→2.
            Globals.setGlobal("F_E", "0");
            Assert.True(run(task("flowEnd", "GLOBAL ADD|F_E|1", "FLOW RETURN")));
            Assert.True(Tasks.performTask("flowEnd"));
            Assert.Equal("2", Globals.getGlobal("F_E"));
        }

        [Fact]
        public void WaitBlocksAndAFailedActionStopsTheTask()
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // The task pauses 200 ms. ADD on the text "x" then fails, the task returns false, and
            // the last write never runs.
            Assert.False(run(task("flowWait",
                "FLOW WAIT|200",
                "GLOBAL WRITE|F_W|x",
                "GLOBAL ADD|F_W|1",
                "GLOBAL WRITE|F_W|after")));
            // The bound of 190 rather than 200 leaves a 10 ms margin.
            Assert.True(watch.ElapsedMilliseconds >= 190);
            Assert.Equal("x", Globals.getGlobal("F_W"));
        }

        [Fact]
        public void GlobalArithmeticAndCopies()
        {
            // Worked values: G_A = 7 × 2 − 4 = 10. COPY takes source then target, so G_B = 10, and
            // 10 / 3 = 3 shows whole-number division. READ takes target then source, so G_C = 10
            // and 10 mod 4 = 2.
            Assert.True(run(task("globals",
                "GLOBAL WRITE|G_A|7",
                "GLOBAL WRITE|G_TWO|2",
                "GLOBAL MULTIPLY|G_A|${G_TWO}",
                "GLOBAL MINUS|G_A|4",
                "GLOBAL COPY|G_A|G_B",
                "GLOBAL DEVIDE|G_B|3",
                "GLOBAL READ|G_C|G_A",
                "GLOBAL MOD|G_C|4",
                "GLOBAL WRITE|G_D|gone",
                "GLOBAL DESTROY|G_D")));
            Assert.Equal("10", Globals.getGlobal("G_A"));
            Assert.Equal("3", Globals.getGlobal("G_B"));
            Assert.Equal("2", Globals.getGlobal("G_C"));
            Assert.DoesNotContain("G_D", Globals.listGlobals().Split('\n'));
            // Dividing by zero fails the task and leaves the global as it was.
            Assert.False(run(task("devideByZero", "GLOBAL DEVIDE|G_A|0")));
            Assert.Equal("10", Globals.getGlobal("G_A"));
        }

        [Fact]
        public void LocalsBelongToTheirTask()
        {
            // LOCAL WRITE keeps the value under this task. LOCAL READ copies it out into a global.
            Assert.True(run(task("locals",
                "LOCAL WRITE|L_K|v1",
                "LOCAL READ|L_OUT|L_K")));
            Assert.Equal("v1", Globals.getGlobal("L_OUT"));
            Assert.Equal("v1", Tasks.getLocal("locals", "L_K"));
        }

        [Fact]
        public void LogWriteGoesToTheLogFile()
        {
            // The GUID makes this line unique in a log that keeps earlier runs. ${LOG_V} is
            // expanded inside the log text.
            Assert.True(run(task("log", "GLOBAL WRITE|LOG_V|marker-" + System.Guid.NewGuid(), "LOG WRITE|info|line ${LOG_V}")));
            // Level "info" is written as "INFO" followed by two spaces, under the logger name
            // itask.Action.
            Assert.Contains("INFO  itask.Action - line " + Globals.getGlobal("LOG_V"), log());
        }
    }
}

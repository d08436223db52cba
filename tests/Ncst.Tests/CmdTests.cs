using System;
using System.Linq;
using System.Text;
using Ncst.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ncst.Tests
{
    public class CmdTests
    {
        [Fact]
        public void Run_ReturnsAndLogsTheProgramsOutput()
        {
            string output = Cmd.Run("echo", "ncst-run-output");

            Assert.Contains("ncst-run-output", output);
            Assert.Contains(Logger.Entries, e => e.Message.Contains("ncst-run-output") && !e.Message.StartsWith("执行："));
        }

        [Fact]
        public void Run_ThrowsForAMissingProgramAndOnTimeout()
        {
            Assert.ThrowsAny<Exception>(() => Cmd.Run("ncst-no-such-program", ""));
            Assert.Throws<TimeoutException>(() => Cmd.Run("sleep", "5", 300));
        }

        [Fact]
        public void RunEx_GivesNullForAMissingProgramAndStdErrOnlyWhenAsked()
        {
            Assert.Null(Cmd.RunEx("ncst-no-such-program", "", 5000, Encoding.UTF8, false));

            string args = "-c \"echo to-out; echo to-err 1>&2\"";
            string plain = Cmd.RunEx("sh", args, 5000, Encoding.UTF8, false);
            string both = Cmd.RunEx("sh", args, 5000, Encoding.UTF8, true);

            Assert.Contains("to-out", plain);
            Assert.DoesNotContain("to-err", plain);
            Assert.Contains("to-err", both);
        }
    }
}

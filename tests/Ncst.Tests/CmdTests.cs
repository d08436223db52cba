/*
 * Tests Cmd.Run and Cmd.RunEx by starting real processes: echo, sleep, sh, and a shell script
 * named sfc.exe. These tests therefore need a Unix-like host that has those programs and chmod.
 * Run throws on failure, while RunEx returns null. Both write the program's output to
 * Logger.Entries. Parallel test runs are switched off for the whole assembly, because other test
 * classes rewrite shared registry values and folders, and every class reads the one shared
 * Logger.Entries list.
 */
using System;
using System.Diagnostics;
using System.IO;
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
            // The command line itself is logged with the "执行：" prefix and also contains the text.
            // Excluding that entry proves the output line was logged on its own.
            Assert.Contains(Logger.Entries, e => e.Message.Contains("ncst-run-output") && !e.Message.StartsWith("执行："));
        }

        [Fact]
        public void Run_ThrowsForAMissingProgramAndOnTimeout()
        {
            Assert.ThrowsAny<Exception>(() => Cmd.Run("ncst-no-such-program", ""));
            // The third argument is the timeout in milliseconds. 300 ms against a 5-second sleep
            // must end in a TimeoutException.
            Assert.Throws<TimeoutException>(() => Cmd.Run("sleep", "5", 300));
        }

        [Fact]
        public void Run_DecodesSfcOutputAsUtf16()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string sfc = Path.Combine(dir, "sfc.exe");
            try
            {
                Directory.CreateDirectory(dir);
                // The text is stored as UTF-16 bytes, so the assertion below only passes if Run
                // decodes output from a program named sfc.exe as UTF-16.
                File.WriteAllBytes(Path.Combine(dir, "out.bin"), Encoding.Unicode.GetBytes("未找到完整性冲突。\r\n"));
                File.WriteAllText(sfc, "#!/bin/sh\ncat \"$(dirname \"$0\")/out.bin\"\n");
                // Without the execute bit, the script could not be started as sfc.exe.
                Process.Start("chmod", "+x " + sfc).WaitForExit();

                Assert.Contains("未找到完整性冲突。", Cmd.Run(sfc, "/scannow"));
                // Each output line is logged with two leading spaces and without its line ending.
                Assert.Contains(Logger.Entries, e => e.Message == "  未找到完整性冲突。");
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void RunEx_GivesNullForAMissingProgramAndStdErrOnlyWhenAsked()
        {
            // Unlike Run, RunEx returns null for a program that cannot be started.
            Assert.Null(Cmd.RunEx("ncst-no-such-program", "", 5000, Encoding.UTF8, false));

            // The script writes one line to stdout and one to stderr. RunEx's last argument
            // decides whether the stderr line is included.
            string args = "-c \"echo to-out; echo to-err 1>&2\"";
            string plain = Cmd.RunEx("sh", args, 5000, Encoding.UTF8, false);
            string both = Cmd.RunEx("sh", args, 5000, Encoding.UTF8, true);

            Assert.Contains("to-out", plain);
            Assert.DoesNotContain("to-err", plain);
            Assert.Contains("to-err", both);
        }
    }
}

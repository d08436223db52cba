/*
 * Tests the order in which ToolLauncher.Resolve looks for a tool. First comes a path saved under
 * the tool's file name in HKCU Software\Ncst\ExternalTools. Next is the TOOLS folder beside the
 * running binary, and otherwise the result is null. DiskInfo64.exe is accepted only when a
 * CdiResource folder sits beside it. Dispose deletes both folders and the saved values, so one
 * test cannot leak a tool into another.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Ncst.Core;
using Xunit;

namespace Ncst.Tests
{
    public class ToolLauncherTests : IDisposable
    {
        private const string SavedKey = @"Software\Ncst\ExternalTools";
        /// <summary>
        /// TOOLS under the test binary's own folder, which is where Resolve looks beside the
        /// program.
        /// </summary>
        private readonly string _tools = Path.Combine(AppContext.BaseDirectory, "TOOLS");
        private readonly string _elsewhere = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(_tools)) Directory.Delete(_tools, true);
            if (Directory.Exists(_elsewhere)) Directory.Delete(_elsewhere, true);
            using (var k = Registry.CurrentUser.CreateSubKey(SavedKey))
            {
                // Passing false means values that a test never saved do not make Dispose throw.
                k.DeleteValue("ncst-test-tool.exe", false);
                k.DeleteValue("DiskInfo64.exe", false);
            }
        }

        private static string Touch(string dir, string file)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, file);
            // An empty file is enough for Resolve to accept the path.
            File.WriteAllText(path, "");
            return path;
        }

        [Fact]
        public void Resolve_FindsAToolInTheToolsFolderBesideTheProgram()
        {
            string path = Touch(_tools, "ncst-test-tool.exe");

            Assert.Equal(path, ToolLauncher.Resolve("ncst-test-tool.exe"));
        }

        [Fact]
        public void Resolve_PrefersThePathTheUserPicked()
        {
            Touch(_tools, "ncst-test-tool.exe");
            string picked = Touch(_elsewhere, "ncst-test-tool.exe");
            // The saved path is stored as a string value named after the exe file.
            Reg.Set(Registry.CurrentUser, SavedKey, "ncst-test-tool.exe", picked, RegistryValueKind.String);

            Assert.Equal(picked, ToolLauncher.Resolve("ncst-test-tool.exe"));
        }

        [Fact]
        public void Resolve_PassesOverDiskInfoWithoutItsResourceFolder()
        {
            string exe = Touch(_tools, "DiskInfo64.exe");
            // The exe exists, but without CdiResource beside it Resolve still returns null.
            Assert.Null(ToolLauncher.Resolve("DiskInfo64.exe"));

            Directory.CreateDirectory(Path.Combine(_tools, "CdiResource"));
            Assert.Equal(exe, ToolLauncher.Resolve("DiskInfo64.exe"));
        }

        [Fact]
        public void Resolve_GivesNullForAToolThatIsNowhere()
        {
            // No file in TOOLS and no saved value, because Dispose cleared what earlier tests
            // wrote, so Resolve returns null.
            Assert.Null(ToolLauncher.Resolve("ncst-test-tool.exe"));
        }
    }
}

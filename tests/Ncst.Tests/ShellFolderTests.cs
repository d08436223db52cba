/*
 * Tests ShellFolder.RedirectAll and RestoreDefaults on five per-user folder values in HKCU User
 * Shell Folders. Those values are Downloads, stored under its GUID name, plus Personal, My
 * Pictures, My Music and My Video. The constructor snapshots the raw, unexpanded values. Dispose
 * writes them back as ExpandString, or deletes any that did not exist, and removes the temporary
 * redirect root.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Ncst.Core;
using Xunit;

namespace Ncst.Tests
{
    /// <summary>
    /// No shell32 here, so ShellFolder takes its User Shell Folders registry fallback; the values
    /// it finds are put back after each test.
    /// </summary>
    public class ShellFolderTests : IDisposable
    {
        private const string Key = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        private static readonly string[] Names = { "{374DE290-123F-4565-9164-39C4925E467B}", "Personal", "My Pictures", "My Music", "My Video" };
        private readonly object[] _saved = new object[Names.Length];
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ShellFolderTests()
        {
            using (var k = Registry.CurrentUser.CreateSubKey(Key))
                for (int i = 0; i < Names.Length; i++)
                    _saved[i] = k.GetValue(Names[i], null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        }

        public void Dispose()
        {
            using (var k = Registry.CurrentUser.CreateSubKey(Key))
                for (int i = 0; i < Names.Length; i++)
                    if (_saved[i] == null) k.DeleteValue(Names[i], false);
                    else k.SetValue(Names[i], _saved[i], RegistryValueKind.ExpandString);
            if (Directory.Exists(_root + "\\")) Directory.Delete(_root + "\\", true);
        }

        [Fact]
        public void RedirectAll_PointsAllFiveFoldersUnderTheTargetAndCreatesThem()
        {
            // RedirectAll returns how many folders it redirected. All five are expected here.
            int n = ShellFolder.RedirectAll(_root);

            Assert.Equal(5, n);
            foreach (string name in Names)
            {
                string value = Convert.ToString(Reg.Get(Registry.CurrentUser, Key, name));
                // Each folder must now point under the temporary root and must also exist on disk.
                Assert.StartsWith(_root, value);
                Assert.True(Directory.Exists(value), value);
            }
        }

        [Fact]
        public void RedirectAll_DoesNothingForABlankRoot()
        {
            // A root made only of whitespace is rejected, with zero folders changed.
            Assert.Equal(0, ShellFolder.RedirectAll("  "));
        }

        [Fact]
        public void RestoreDefaults_WritesTheUserProfileDefaults()
        {
            Assert.Equal(5, ShellFolder.RestoreDefaults());

            using (var k = Registry.CurrentUser.OpenSubKey(Key))
            {
                // Reading raw shows that the defaults are stored with the %USERPROFILE%
                // placeholder, not as an expanded path.
                var raw = RegistryValueOptions.DoNotExpandEnvironmentNames;
                Assert.Equal("%USERPROFILE%\\Downloads", k.GetValue(Names[0], null, raw));
                Assert.Equal("%USERPROFILE%\\Documents", k.GetValue("Personal", null, raw));
                Assert.Equal("%USERPROFILE%\\Videos", k.GetValue("My Video", null, raw));
            }
        }
    }
}

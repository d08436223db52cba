/*
 * Tests Reg.Set, Get, DeleteValue and DeleteKey against an HKCU subkey named with a fresh GUID.
 * xUnit builds a new instance for each test, so every test gets its own key, and Dispose removes
 * that key. Each test checks both the stored values and the messages Reg writes to the shared
 * Logger.Entries.
 */
using System;
using Microsoft.Win32;
using Ncst.Core;
using Xunit;

namespace Ncst.Tests
{
    public class RegTests : IDisposable
    {
        private readonly string _path = @"Software\Ncst.Tests\" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// With false as the second argument, a key that a test already deleted does not make
        /// Dispose throw.
        /// </summary>
        public void Dispose() { Registry.CurrentUser.DeleteSubKeyTree(_path, false); }

        private static bool Logged(LogLevel level, string text)
        {
            // Entries from every test share this list. Matching on level plus a substring of this
            // test's unique path keeps the checks apart.
            foreach (var e in Logger.Entries) if (e.Level == level && e.Message.Contains(text)) return true;
            return false;
        }

        [Fact]
        public void SetThenGet_KeepsDwordStringAndBinaryAndLogsEachWrite()
        {
            Reg.Set(Registry.CurrentUser, _path, "Dword", 506, RegistryValueKind.DWord);
            Reg.Set(Registry.CurrentUser, _path, "Text", "Segoe UI", RegistryValueKind.String);
            Reg.Set(Registry.CurrentUser, _path, "Blob", new byte[] { 1, 2, 3 }, RegistryValueKind.Binary);

            Assert.Equal(506, Reg.Get(Registry.CurrentUser, _path, "Dword"));
            Assert.Equal("Segoe UI", Reg.Get(Registry.CurrentUser, _path, "Text"));
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])Reg.Get(Registry.CurrentUser, _path, "Blob"));
            // The DWord is logged as eight hex digits. 506 is 0x1FA, padded to 0x000001FA.
            Assert.True(Logged(LogLevel.Ok, "HKCU\\" + _path + "  [Dword] = 0x000001FA"));
            Assert.True(Logged(LogLevel.Ok, "[Text] = Segoe UI"));
        }

        [Fact]
        public void DeleteValueAndDeleteKey_RemoveWhatWasWrittenAndLogIt()
        {
            Reg.Set(Registry.CurrentUser, _path, "A", 1, RegistryValueKind.DWord);
            Reg.Set(Registry.CurrentUser, _path, "B", 2, RegistryValueKind.DWord);

            Reg.DeleteValue(Registry.CurrentUser, _path, "A");
            Assert.Null(Reg.Get(Registry.CurrentUser, _path, "A"));
            Assert.Equal(2, Reg.Get(Registry.CurrentUser, _path, "B"));
            Assert.True(Logged(LogLevel.Ok, "注册表删除值 HKCU\\" + _path + "  [A]"));

            Reg.DeleteKey(Registry.CurrentUser, _path);
            // OpenSubKey returns null once the key is gone.
            Assert.Null(Registry.CurrentUser.OpenSubKey(_path));
            Assert.True(Logged(LogLevel.Ok, "注册表删除 HKCU\\" + _path));
        }

        [Fact]
        public void Get_GivesNullForAMissingKey()
        {
            Assert.Null(Reg.Get(Registry.CurrentUser, _path + @"\Missing", "Any"));
        }

        [Fact]
        public void Set_LogsAFailedWriteAsAnError()
        {
            // This text cannot be stored as a DWord. Set does not throw; it logs an Err entry and
            // leaves no value.
            Reg.Set(Registry.CurrentUser, _path, "Bad", "not a number", RegistryValueKind.DWord);

            Assert.Null(Reg.Get(Registry.CurrentUser, _path, "Bad"));
            Assert.True(Logged(LogLevel.Err, "注册表写入失败 HKCU\\" + _path + " [Bad]"));
        }
    }
}

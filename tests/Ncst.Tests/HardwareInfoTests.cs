/*
 * Writes version values into the HKLM CurrentVersion key and checks IsWin11 and OsName against
 * them. The tests therefore need write access to that key. The constructor snapshots the three
 * values, and Dispose writes them back, so each test leaves the machine as it found it. The disk
 * test relies on WMI giving no usable answer on the host.
 */
using System;
using Microsoft.Win32;
using Ncst.Core;
using Xunit;

namespace Ncst.Tests
{
    public class HardwareInfoTests : IDisposable
    {
        private const string Key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private static readonly string[] Names = { "CurrentBuild", "ProductName", "DisplayVersion" };
        /// <summary>
        /// Index-aligned with Names. A null entry means the value did not exist before the test.
        /// </summary>
        private readonly object[] _saved = new object[Names.Length];

        public HardwareInfoTests()
        {
            for (int i = 0; i < Names.Length; i++) _saved[i] = Reg.Get(Registry.LocalMachine, Key, Names[i]);
        }

        public void Dispose()
        {
            using (var k = Registry.LocalMachine.CreateSubKey(Key))
                for (int i = 0; i < Names.Length; i++)
                    if (_saved[i] == null) k.DeleteValue(Names[i], false);
                    else k.SetValue(Names[i], _saved[i]);
        }

        private static void SetVersion(string build, string product, string display)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(Key))
            {
                k.SetValue("CurrentBuild", build);
                k.SetValue("ProductName", product);
                k.SetValue("DisplayVersion", display);
            }
        }

        [Fact]
        public void Build22000AndAbove_IsWindows11AndCorrectsTheProductName()
        {
            SetVersion("22631", "Windows 10 Pro", "23H2");

            Assert.True(HardwareInfo.IsWin11);
            // Build 22631 is at least 22000, so "Windows 10 Pro" is rewritten and the display
            // version and build are appended.
            Assert.Equal("Windows 11 Pro 23H2（内部版本 22631）", HardwareInfo.OsName);
        }

        [Fact]
        public void BuildBelow22000_StaysWindows10()
        {
            SetVersion("19045", "Windows 10 Pro", "22H2");

            Assert.False(HardwareInfo.IsWin11);
            Assert.Equal("Windows 10 Pro 22H2（内部版本 19045）", HardwareInfo.OsName);
        }

        [Fact]
        public void DiskType_IsUnknownWhenWmiGivesNothing()
        {
            // With no Storage WMI data, ReadDiskType falls through to the unknown label, and that
            // answer stays cached for the rest of the run.
            Assert.Equal("未知（未能识别）", HardwareInfo.DiskTypeText);
            Assert.False(HardwareInfo.IsSsdOnly);
            Assert.EndsWith(" · 未知（未能识别）", HardwareInfo.SummaryText);
        }
    }
}

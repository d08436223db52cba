/*
 * Reports the Windows version, whether the machine is portable, and what kind of disks it has, for
 * display on the optimisation page. The OS values are read from the registry through Reg.Get on
 * every access. The laptop and disk results come from one WMI query each, which runs on first use
 * and is then cached in a Lazy. Every failure turns into a fallback value (false, desktop, or the
 * "unknown" disk label) instead of an exception. SummaryText joins the three parts with " · ".
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;

namespace Ncst.Core
{
    /// <summary>
    /// 硬件适配检测（优化中心用）：系统版本、笔记本/台式机、硬盘类型。
    /// 查询失败一律给「未知」值，不向页面抛异常。
    /// </summary>
    public static class HardwareInfo
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Each Lazy runs its WMI reader once, on first access. Later reads reuse the cached
        /// answer, even if the hardware changes while the program is running.
        /// </summary>
        private static readonly Lazy<bool> Laptop = new Lazy<bool>(ReadIsLaptop);
        private static readonly Lazy<string> DiskType = new Lazy<string>(ReadDiskType);

        /// <summary>
        /// From CurrentBuild in the registry: on net48 Environment.OSVersion stops at 6.2.9200.
        /// </summary>
        public static bool IsWin11
        {
            get
            {
                int build;
                // A missing value becomes an empty string through Convert.ToString, so TryParse
                // fails and the result is false. For example, "22631" gives true and "19045" gives
                // false.
                return int.TryParse(Convert.ToString(Reg.Get(Registry.LocalMachine, CurrentVersionKey, "CurrentBuild")), out build)
                       && build >= 22000;
            }
        }

        /// <summary>
        /// ProductName still says Windows 10 on Windows 11, so it is corrected by IsWin11.
        /// </summary>
        public static string OsName
        {
            get
            {
                string product = Convert.ToString(Reg.Get(Registry.LocalMachine, CurrentVersionKey, "ProductName"));
                if (string.IsNullOrEmpty(product)) product = "Windows";
                // Only the exact substring "Windows 10" is swapped. "Windows 10 Pro" on build
                // 22631 becomes "Windows 11 Pro".
                if (IsWin11) product = product.Replace("Windows 10", "Windows 11");
                string display = Convert.ToString(Reg.Get(Registry.LocalMachine, CurrentVersionKey, "DisplayVersion"));
                string build = Convert.ToString(Reg.Get(Registry.LocalMachine, CurrentVersionKey, "CurrentBuild"));
                // Empty parts are left out. "Windows 11 Pro", "23H2" and "22631" give "Windows 11
                // Pro 23H2（内部版本 22631）".
                return product + (string.IsNullOrEmpty(display) ? "" : " " + display)
                       + (string.IsNullOrEmpty(build) ? "" : "（内部版本 " + build + "）");
            }
        }

        public static bool IsLaptop { get { return Laptop.Value; } }

        public static string MachineTypeText { get { return IsLaptop ? "笔记本" : "台式机"; } }

        public static string DiskTypeText { get { return DiskType.Value; } }

        /// <summary>
        /// This compares against the exact label that ReadDiskType returns, so renaming that label
        /// breaks this check.
        /// </summary>
        public static bool IsSsdOnly { get { return DiskTypeText == "纯固态 SSD"; } }

        public static string SummaryText { get { return OsName + " · " + MachineTypeText + " · " + DiskTypeText; } }

        private static bool ReadIsLaptop()
        {
            try
            {
                // Any battery reported by WMI counts as a laptop before the chassis types are
                // looked at.
                using (var s = new ManagementObjectSearcher("SELECT * FROM Win32_Battery"))
                    if (s.Get().Count > 0) return true;
                // Portable, laptop, notebook, hand held, sub notebook, tablet, convertible, detachable.
                var portable = new HashSet<int> { 8, 9, 10, 11, 14, 30, 31, 32 };
                using (var s = new ManagementObjectSearcher("SELECT ChassisTypes FROM Win32_SystemEnclosure"))
                    foreach (ManagementObject o in s.Get())
                        foreach (ushort t in (ushort[])o["ChassisTypes"] ?? new ushort[0])
                            if (portable.Contains(t)) return true;
            }
            catch { }
            // Reached when there is no battery, no portable chassis type, or a query threw. All
            // three count as desktop.
            return false;
        }

        private static string ReadDiskType()
        {
            int ssd = 0, hdd = 0;
            try
            {
                using (var s = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage", "SELECT MediaType FROM MSFT_PhysicalDisk"))
                    foreach (ManagementObject o in s.Get())
                    {
                        // Per the labels below, MediaType 4 is counted as SSD and 3 as HDD. Any
                        // other value is ignored.
                        int media = Convert.ToInt32(o["MediaType"]);
                        if (media == 4) ssd++;
                        else if (media == 3) hdd++;
                    }
            }
            catch { }
            // A mix wins first. For example, ssd=1 and hdd=2 gives "固态 + 机械".
            if (ssd > 0 && hdd > 0) return "固态 + 机械";
            if (ssd > 0) return "纯固态 SSD";
            if (hdd > 0) return "机械硬盘 HDD";
            // Reached when no disk was recognised or the WMI query failed.
            return "未知（未能识别）";
        }
    }
}

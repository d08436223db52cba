/*
 * Provides a WPF maintenance page that frees disk space, resets networking, pauses or restores
 * Windows Update, and opens system consoles or external tools. The deep-cleanup rows are built
 * once in the constructor and kept in _cleanRows. Each row pairs a size-scan delegate with a
 * delete delegate, and the scan and run handlers call these on a thread-pool task, then write the
 * results into the row labels after the await. Every directory wipe goes through CleanDir, which
 * uses FilesUnder to enumerate files recursively and skips anything it cannot delete. The update
 * pause and resume handlers write several registry locations and run sc commands in sequence, and
 * the pause handler then reads values back for the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Ncst.Core;

namespace Ncst.Pages
{
    public partial class MaintenancePage : Page
    {
        // 任务执行中标志：固定清理 / 深度清理 各一个
        private bool _busy;
        /// <summary>
        /// The two flags are independent, so a fixed cleanup and a deep-cleanup task do not block
        /// each other; _cleanBusy is shared by the deep-clean scan and run handlers.
        /// </summary>
        private bool _cleanBusy;

        // Windows Update 控制所用的注册表/服务常量
        private const string UxSettings = @"SOFTWARE\Microsoft\WindowsUpdate\UX\Settings";
        /// <summary>
        /// The trailing backslash lets a service name be appended directly, as in ServicesKey +
        /// "wuauserv", to reach that service's key.
        /// </summary>
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        // 深度清理逐项偏好：每项 = 占用扫描 + 删除动作
        private readonly List<CleanRow> _cleanRows = new List<CleanRow>();

        public MaintenancePage()
        {
            // This call must come first, because BuildCleanItems adds rows to CleanList and
            // resolves brushes with FindResource, and both need the loaded XAML.
            InitializeComponent();
            BuildCleanItems();
        }

        // 拼接基准目录与子路径
        private static string SubPath(string baseDir, string sub) { return Path.Combine(baseDir, sub); }

        // 目录占用大小（字节），目录不存在返回 0
        private static long DirBytes(string dir, string pattern = "*")
        {
            // Any failure, such as a denied root directory, makes the whole result 0, so an
            // unreadable directory reads the same as an empty one; the inner try skips only the
            // length of a single file.
            try
            {
                if (!Directory.Exists(dir)) return 0;
                long s = 0;
                foreach (var fi in FilesUnder(new DirectoryInfo(dir), pattern))
                { try { s += fi.Length; } catch { } }
                return s;
            }
            catch { return 0; }
        }

        // 递归列出文件；无权列出的子目录整棵跳过，不影响其余文件
        private static IEnumerable<FileInfo> FilesUnder(DirectoryInfo dir, string pattern)
        {
            // C# forbids yield return inside a try that has a catch, so both arrays are fetched
            // inside the try and yielded afterwards. Enumeration is lazy: a subdirectory is listed
            // only when iteration reaches it.
            FileInfo[] files; DirectoryInfo[] subs;
            try { files = dir.GetFiles(pattern); subs = dir.GetDirectories(); }
            catch { yield break; }
            foreach (var f in files) yield return f;
            foreach (var sub in subs)
                foreach (var f in FilesUnder(sub, pattern)) yield return f;
        }

        // 单个文件大小（字节），文件不存在返回 0
        private static long FileBytes(string path)
        {
            // Returns 0 for a missing file and for any error while reading its length.
            try { return File.Exists(path) ? new FileInfo(path).Length : 0; }
            catch { return 0; }
        }

        // 多个候选目录的占用合计
        private static long SumDirs(string[] dirs, string pattern = "*")
        {
            // The same pattern is applied to every directory, and each directory contributes 0 if
            // it is missing or unreadable.
            long s = 0;
            foreach (var d in dirs) s += DirBytes(d, pattern);
            return s;
        }

        // 字节格式化
        private static string Fmt(long b)
        {
            // A negative size is the marker that Scan returns for system-managed rows. The
            // thresholds are binary: 1,610,612,736 bytes gives "1.50 GB", 5,242,880 gives "5.0
            // MB", and 1,536 gives "2 KB" because the "0" format rounds 1.5 up. Anything under 512
            // bytes shows "0 KB".
            if (b < 0) return "系统管理";
            if (b >= (1L << 30)) return (b / 1024.0 / 1024 / 1024).ToString("0.00") + " GB";
            if (b >= (1L << 20))  return (b / 1024.0 / 1024).ToString("0.0") + " MB";
            return (b / 1024.0).ToString("0") + " KB";
        }

        // 一项深度清理：名称 + 扫描占用 + 删除动作 + 复选框 + 占用标签
        private class CleanRow
        {
            /// <summary>
            /// Scan and Clean are set when a row is declared. Box and SizeLabel are filled later,
            /// once BuildCleanItems has created the controls.
            /// </summary>
            public string Name;
            public Func<long> Scan;
            public Action Clean;
            public CheckBox Box;
            public TextBlock SizeLabel;
        }

        // 构建逐项偏好列表（10 项）
        private void BuildCleanItems()
        {
            // These folder paths are resolved once and captured by the Scan and Clean lambdas
            // below.
            string local  = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // The update-cache row stops wuauserv and bits before deleting and starts them again
            // afterwards. The Delivery Optimization row runs the PowerShell cmdlet before wiping
            // the cache folder. The recycle bin and DNS rows return -1 from Scan, so their labels
            // show the system-managed text. List order becomes display order and sets the index
            // that the scan arrays rely on.
            var items = new List<CleanRow>
            {
                new CleanRow { Name = "系统临时文件（%TEMP% / Windows\\Temp）",
                    Scan = () => SumDirs(new[] { Path.GetTempPath(), SubPath(windir, "Temp") }),
                    Clean = () => { CleanDir(Path.GetTempPath()); CleanDir(SubPath(windir, "Temp")); } },
                new CleanRow { Name = "Windows 更新缓存（SoftwareDistribution\\Download）",
                    Scan = () => DirBytes(SubPath(windir, @"SoftwareDistribution\Download")),
                    Clean = () => { Cmd.Run("cmd.exe", "/c net stop wuauserv & net stop bits & ver >nul", 300000); CleanDir(SubPath(windir, @"SoftwareDistribution\Download")); Cmd.Run("cmd.exe", "/c net start wuauserv & net start bits", 300000); } },
                new CleanRow { Name = "缩略图 / 图标缓存（被占用项自动跳过）",
                    Scan = () => DirBytes(SubPath(local, @"Microsoft\Windows\Explorer"), "thumbcache_*.db") + DirBytes(SubPath(local, @"Microsoft\Windows\Explorer"), "iconcache_*.db"),
                    Clean = () => { var d = SubPath(local, @"Microsoft\Windows\Explorer"); try { if (Directory.Exists(d)) foreach (var f in Directory.GetFiles(d, "*.db")) { try { File.Delete(f); } catch { } } } catch { } } },
                new CleanRow { Name = "错误报告与内存转储（Minidump / WER / CrashDumps）",
                    Scan = () => SumDirs(new[] { SubPath(windir, "Minidump"), Path.Combine(local, "CrashDumps"), SubPath(common, @"Microsoft\Windows\WER") }) + FileBytes(SubPath(windir, "MEMORY.DMP")),
                    Clean = () => { CleanDir(SubPath(windir, "Minidump")); CleanDir(Path.Combine(local, "CrashDumps")); CleanDir(SubPath(common, @"Microsoft\Windows\WER")); try { File.Delete(SubPath(windir, "MEMORY.DMP")); } catch { } } },
                new CleanRow { Name = "Prefetch 预读取（C:\\Windows\\Prefetch）",
                    Scan = () => DirBytes(SubPath(windir, "Prefetch")),
                    Clean = () => CleanDir(SubPath(windir, "Prefetch")) },
                new CleanRow { Name = "DirectX 着色器缓存（D3DSCache）",
                    Scan = () => DirBytes(SubPath(local, "D3DSCache")),
                    Clean = () => CleanDir(SubPath(local, "D3DSCache")) },
                new CleanRow { Name = "传递优化缓存（Delivery Optimization）",
                    Scan = () => DirBytes(SubPath(windir, @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache")),
                    Clean = () => { Cmd.Run("powershell.exe", "-NoProfile -Command \"Delete-DeliveryOptimizationCache -Force\"", 120000); CleanDir(SubPath(windir, @"ServiceProfiles\NetworkService\AppData\Local\Microsoft\Windows\DeliveryOptimization\Cache")); } },
                new CleanRow { Name = "字体缓存（FontCache，被占用项自动跳过）",
                    Scan = () => DirBytes(SubPath(windir, @"ServiceProfiles\LocalService\AppData\Local\FontCache")),
                    Clean = () => CleanDir(SubPath(windir, @"ServiceProfiles\LocalService\AppData\Local\FontCache")) },
                new CleanRow { Name = "回收站（所有分区）",
                    Scan = () => -1,
                    Clean = () => Cmd.Run("powershell.exe", "-NoProfile -Command \"Clear-RecycleBin -Force -ErrorAction SilentlyContinue\"", 120000) },
                new CleanRow { Name = "DNS 解析缓存",
                    Scan = () => -1,
                    Clean = () => Cmd.Run("ipconfig", "/flushdns", 300000) },
            };

            foreach (var t in items)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };
                // Every row starts checked. FindResource throws if the TextMain or TextSub key is
                // not defined.
                var cb = new CheckBox { Content = t.Name, Foreground = (Brush)FindResource("TextMain"), FontSize = 13, VerticalAlignment = VerticalAlignment.Center, IsChecked = true };
                // Holds a full-width space and a dash until the first scan replaces it.
                var sz = new TextBlock { Text = "　—", Foreground = (Brush)FindResource("TextSub"), FontSize = 12, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
                row.Children.Add(cb); row.Children.Add(sz);
                CleanList.Children.Add(row);
                // The row keeps its checkbox and label, so the click handlers can read the choice
                // and show sizes without searching the visual tree.
                t.Box = cb; t.SizeLabel = sz;
                _cleanRows.Add(t);
            }
        }

        // ================= 深度清理：扫描占用 =================
        private async void BtnScanClean_Click(object sender, RoutedEventArgs e)
        {
            if (_cleanBusy) { Logger.Warn("有清理任务正在执行，请等待完成"); return; }
            // The check and the set both happen on the UI thread before any await, so a second
            // click sees the flag. Disabling both buttons also stops the run handler from starting
            // mid-scan.
            _cleanBusy = true; btnScanClean.IsEnabled = btnRunClean.IsEnabled = false;
            try
            {
                Logger.Info("—— 深度清理：后台扫描各项目前占用 ——");
                // Scanning walks whole directory trees, so it runs off the UI thread. sizes[i]
                // lines up with _cleanRows[i].
                var sizes = await Task.Run(() =>
                {
                    var arr = new long[_cleanRows.Count];
                    for (int i = 0; i < _cleanRows.Count; i++) arr[i] = _cleanRows[i].Scan();
                    return arr;
                });
                // After the await, execution is back on the UI thread, where the TextBlocks may be
                // changed.
                for (int i = 0; i < _cleanRows.Count; i++) _cleanRows[i].SizeLabel.Text = "　" + Fmt(sizes[i]);
                Logger.Ok("扫描完成，占用明细见各项目右侧（回收站/DNS 为系统管理项）");
            }
            catch (Exception ex) { Logger.Err("扫描失败：" + ex.Message); }
            finally { _cleanBusy = false; btnScanClean.IsEnabled = btnRunClean.IsEnabled = true; }
        }

        // ================= 深度清理：按偏好执行 =================
        private async void BtnRunClean_Click(object sender, RoutedEventArgs e)
        {
            if (_cleanBusy) { Logger.Warn("有清理任务正在执行，请等待完成"); return; }
            // Checkbox state is read here on the UI thread, because WPF controls cannot be
            // accessed inside Task.Run. IsChecked is a nullable bool, so == true treats an
            // indeterminate state as unchecked.
            var picked = new List<CleanRow>();
            foreach (var r in _cleanRows) if (r.Box.IsChecked == true) picked.Add(r);
            // Returns before setting _cleanBusy, so an empty selection leaves the buttons
            // untouched.
            if (picked.Count == 0) { Logger.Info("未勾选任何清理项"); return; }

            _cleanBusy = true; btnScanClean.IsEnabled = btnRunClean.IsEnabled = false;
            try
            {
                await Task.Run(() =>
                {
                    foreach (var r in picked)
                    {
                        Logger.Info("—— 清理：" + r.Name + " ——");
                        // Each item has its own catch, so one failing Clean delegate is logged and
                        // the remaining picked items still run.
                        try { r.Clean(); } catch (Exception ex) { Logger.Err("清理项异常：" + ex.Message); }
                    }
                });
                // 清理后再扫一次，刷新各项占用（被占用项会自动跳过，所以有可能仍有残留）
                var sizes = await Task.Run(() =>
                {
                    // Rescans every row, not just the picked ones, so all labels reflect the
                    // current state after cleaning.
                    var arr = new long[_cleanRows.Count];
                    for (int i = 0; i < _cleanRows.Count; i++) arr[i] = _cleanRows[i].Scan();
                    return arr;
                });
                for (int i = 0; i < _cleanRows.Count; i++) _cleanRows[i].SizeLabel.Text = "　" + Fmt(sizes[i]);
                Logger.Ok("✅ 深度清理完成（共 " + picked.Count + " 项），各项目前占用已刷新；被占用文件自动跳过");
            }
            catch (Exception ex) { Logger.Err("深度清理失败：" + ex.Message); }
            finally { _cleanBusy = false; btnScanClean.IsEnabled = btnRunClean.IsEnabled = true; }
        }

        // 供外部调用的入口
        public void DoClean() { BtnClean_Click(null, null); }
        /// <summary>
        /// These wrappers pass null for sender and e, which the handlers never read. Since the
        /// handlers are async void or synchronous, DoClean returns at its first await, and the
        /// caller cannot wait for the cleanup or observe its outcome.
        /// </summary>
        public void DoPauseUpdate() { BtnPauseUpdate_Click(null, null); }
        public void DoResumeUpdate() { BtnResumeUpdate_Click(null, null); }

        // ================= 固定清理 =================
        private async void BtnClean_Click(object sender, RoutedEventArgs e)
        {
            // Only _busy guards this path, and no button is disabled, so a repeat call while the
            // cleanup runs is logged and ignored.
            if (_busy) { Logger.Warn("有任务正在执行，请等待完成"); return; }
            _busy = true;
            try
            {
                await Task.Run(() =>
                {
                    Logger.Info("—— 清理临时文件与更新缓存 ——");
                    CleanDir(Path.GetTempPath());
                    CleanDir(@"C:\Windows\Temp");
                    // The update services are stopped so the Download folder is not in use while
                    // it is deleted, and they are restarted right after.
                    Cmd.Run("cmd.exe", "/c net stop wuauserv & net stop bits & ver >nul", 300000);
                    CleanDir(@"C:\Windows\SoftwareDistribution\Download");
                    Cmd.Run("cmd.exe", "/c net start wuauserv & net start bits", 300000);
                    Logger.Ok("临时文件与更新缓存清理完成");
                });
            }
            catch (Exception ex) { Logger.Err("清理任务出错：" + ex.Message); }
            finally { _busy = false; }
        }

        /// <summary>
        /// Works in two phases. First every file in the tree is deleted one by one, with locked
        /// files skipped and only successful deletes counted. Then each top-level subdirectory is
        /// removed recursively; one still holding a locked file throws and is left in place. The
        /// directory passed in is never deleted itself.
        /// </summary>
        private void CleanDir(string dir)
        {
            try
            {
                if (!Directory.Exists(dir)) { Logger.Warn("目录不存在，跳过：" + dir); return; }
                int c = 0;
                // 1) 递归删除全部文件（文件级跳过被占用）
                foreach (var f in FilesUnder(new DirectoryInfo(dir), "*"))
                {
                    try { f.Delete(); c++; }
                    catch { /* 被占用，跳过 */ }
                }
                // 2) 删除顶级子目录（失败则跳过）
                foreach (var d in Directory.GetDirectories(dir, "*", SearchOption.TopDirectoryOnly))
                {
                    try { Directory.Delete(d, true); } catch { /* 非空等，跳过 */ }
                }
                Logger.Ok("已清理 " + dir + "（删除 " + c + " 个文件，被占用项自动跳过）");
            }
            catch (Exception ex) { Logger.Err("清理 " + dir + " 失败：" + ex.Message); }
        }

        // ============ 重置网络环境 ============
        private void BtnWinsock_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is checked after the command runs, so the warning is logged whatever the
            // result.
            Cmd.Run("netsh", "winsock reset", 300000);
            Logger.Warn("Winsock 已重置，请重启电脑生效（网络栈将恢复出厂默认，即自动还原）");
        }

        private void BtnDns_Click(object sender, RoutedEventArgs e)
        {
            Cmd.Run("ipconfig", "/flushdns", 300000);
            // The DNS flush runs first, and the TCP/IP reset follows no matter how the flush
            // turned out.
            Cmd.Run("netsh", "int ip reset", 300000);
            Logger.Warn("DNS 缓存已刷新、TCP/IP 已重置，重启电脑生效（即恢复自动获取，即自动还原）");
        }

        // ============ 禁止 / 恢复 Windows 更新 ============
        private void BtnPauseUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Both times are converted to UTC, and the literal Z marks them as UTC. In a UTC+8
            // zone, for example, the end date 2080-12-31 00:00 local is stored as
            // 2080-12-30T16:00:00Z.
            var now = DateTime.Now;
            // 持久时间：2080-12-31，UX\Settings 里存 UTC 秒级 ISO 字符串
            var end = new DateTime(2080, 12, 31);
            const string iso = "yyyy-MM-ddTHH:mm:ssZ";
            try
            {
                // ① 用户级“暂停更新” UI 时间戳
                using (var ux = Registry.LocalMachine.CreateSubKey(UxSettings, true))
                {
                    // Writing under HKLM needs elevation. Without it CreateSubKey throws, the
                    // catch below logs the error, and none of the later steps run. A failure
                    // partway through leaves the earlier steps applied.
                    ux.SetValue("PauseFeatureUpdatesStartTime", now.ToUniversalTime().ToString(iso));
                    ux.SetValue("PauseFeatureUpdatesEndTime", end.ToUniversalTime().ToString(iso));
                    ux.SetValue("PauseQualityUpdatesStartTime", now.ToUniversalTime().ToString(iso));
                    ux.SetValue("PauseQualityUpdatesEndTime", end.ToUniversalTime().ToString(iso));
                    ux.SetValue("PauseUpdatesStartTime", now.ToUniversalTime().ToString(iso));
                    ux.SetValue("PauseUpdatesExpiryTime", end.ToUniversalTime().ToString(iso));
                }
                Logger.Ok("① 更新暂停时间已设为 2080-12-31（"
                    + Reg.RootName(Registry.LocalMachine) + @"\SOFTWARE\Microsoft\WindowsUpdate\UX\Settings）");

                // ② 组策略级：禁用自动更新
                Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "NoAutoUpdate", 1, RegistryValueKind.DWord);
                Logger.Ok("② 组策略已禁用自动更新（NoAutoUpdate=1）");

                // ③ 服务级：禁用 wuauserv + WaaSMedic（防自愈） + DoSvc（传递优化）
                Reg.Set(Registry.LocalMachine, ServicesKey + "wuauserv", "Start", 4, RegistryValueKind.DWord);
                Reg.Set(Registry.LocalMachine, ServicesKey + "WaaSMedicSvc", "Start", 4, RegistryValueKind.DWord);
                Reg.Set(Registry.LocalMachine, ServicesKey + "DoSvc", "Start", 4, RegistryValueKind.DWord);
                Cmd.Run("cmd.exe", "/c sc stop wuauserv & sc config wuauserv start= disabled & sc config DoSvc start= disabled & sc stop DoSvc & sc config WaaSMedicSvc start= disabled & sc stop WaaSMedicSvc", 300000);
                Logger.Ok("③ wuauserv + WaaSMedic(防自愈) + DoSvc(传递优化) 已全部禁用并停止");

                // 真实回读校验：确认数据写进了注册表
                using (var ux = Registry.LocalMachine.OpenSubKey(UxSettings))
                {
                    // If the key is missing, ux is null and Convert.ToString(null) gives an empty
                    // string, which is shown as not written.
                    var v = Convert.ToString(ux?.GetValue("PauseUpdatesExpiryTime"));
                    Logger.Info("回读校验 → PauseUpdatesExpiryTime = " + (string.IsNullOrEmpty(v) ? "(未写入)" : v));
                }
                // When Reg.Get yields null, 3 is reported instead, so a missing Start value is
                // logged as 3 rather than throwing.
                int wua  = Convert.ToInt32(Reg.Get(Registry.LocalMachine, ServicesKey + "wuauserv", "Start") ?? 3);
                int waas = Convert.ToInt32(Reg.Get(Registry.LocalMachine, ServicesKey + "WaaSMedicSvc", "Start") ?? 3);
                Logger.Info("回读校验 → wuauserv.Start = " + wua + "（4=已禁用），WaaSMedicSvc.Start = " + waas + "（4=已禁用）");
                Logger.Ok("✅ 四重禁止更新完成：暂停至 2080-12-31 + 组策略禁自动更新 + 三服务禁用 + 防自愈锁定");
                Logger.Warn("提示：设置→Windows 更新 页面重开后才会显示『更新已暂停，直到 2080/12/31』");
            }
            catch (Exception ex) { Logger.Err("禁止更新失败：" + ex.Message); }
        }

        private void BtnResumeUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OpenSubKey returns null when the key does not exist, and in that case no values
                // are deleted. Passing false to DeleteValue keeps absent values from throwing.
                using (var ux = Registry.LocalMachine.OpenSubKey(UxSettings, true))
                {
                    if (ux != null)
                    {
                        foreach (var name in new[] { "PauseFeatureUpdatesStartTime", "PauseFeatureUpdatesEndTime", "PauseQualityUpdatesStartTime", "PauseQualityUpdatesEndTime", "PauseUpdatesStartTime", "PauseUpdatesExpiryTime" })
                        {
                            ux.DeleteValue(name, false);   // 不存在就静默跳过
                        }
                    }
                }
                Logger.Ok("① 更新暂停时间已清除");

                // Only the NoAutoUpdate value is removed. The AU key itself stays in place.
                Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "NoAutoUpdate");
                Logger.Ok("② 组策略自动更新已恢复");

                // ③ 全部恢复：wuauserv+WaaSMedic 恢复手动(start=3)、DoSvc 恢复自动
                Reg.Set(Registry.LocalMachine, ServicesKey + "wuauserv", "Start", 3, RegistryValueKind.DWord);
                Reg.Set(Registry.LocalMachine, ServicesKey + "WaaSMedicSvc", "Start", 3, RegistryValueKind.DWord);
                Reg.Set(Registry.LocalMachine, ServicesKey + "DoSvc", "Start", 2, RegistryValueKind.DWord);
                Cmd.Run("cmd.exe", "/c sc config wuauserv start= demand & sc config WaaSMedicSvc start= demand & sc config DoSvc start= delayed-auto", 300000);
                Logger.Ok("③ Windows Update 全部服务已恢复（wuauserv/WaaSMedic 手动、DoSvc 自动）");
                Logger.Ok("✅ Windows 更新已完全恢复默认");
            }
            catch (Exception ex) { Logger.Err("恢复更新失败：" + ex.Message); }
        }

        // ================= 基础选项 =================
        private void BtnDevMgr_Click(object sender, RoutedEventArgs e)   { Start("devmgmt.msc");   Logger.Info("已打开设备管理器"); }
        /// <summary>
        /// The MMC consoles open through Start, while the third-party tools go through ToolLauncher
        /// using an executable name and a display name.
        /// </summary>
        private void BtnGpEdit_Click(object sender, RoutedEventArgs e)   { Start("gpedit.msc");     Logger.Info("已打开本地组策略编辑器"); }
        private void BtnServices_Click(object sender, RoutedEventArgs e) { Start("services.msc");  Logger.Info("已打开服务管理器"); }
        private void BtnVisualMaster_Click(object sender, RoutedEventArgs e) { ToolLauncher.Launch("visualmaster.exe", "软媒美化大师"); }
        private void BtnWinMaster_Click(object sender, RoutedEventArgs e)    { ToolLauncher.Launch("winmaster.exe", "软媒Win大师"); }
        private void BtnCleanMaster_Click(object sender, RoutedEventArgs e)  { ToolLauncher.Launch("清理cleanmaster.exe", "软媒清理大师"); }

        /// <summary>
        /// UseShellExecute must be true so the .msc file opens with its associated handler. Without
        /// it the process start fails, because an .msc file is not an executable, and the catch
        /// logs the error.
        /// </summary>
        private void Start(string msc) { try { Process.Start(new ProcessStartInfo(msc) { UseShellExecute = true }); } catch (Exception ex) { Logger.Err("打开 " + msc + " 失败：" + ex.Message); } }
    }
}

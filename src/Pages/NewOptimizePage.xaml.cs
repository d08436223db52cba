/*
 * Builds a WPF page that lists Windows tweaks and runs them on request. Each tweak is an Item
 * holding a title, an optional description, visibility flags and a paired Apply and Restore
 * delegate. The constructor fills the data-drive combo box and builds the full list, keeping as
 * grouped checkboxes in _rows only the items that pass the OS and laptop filters. It then starts a
 * background disk probe, which later rewrites the hardware banner and the SysMain item's
 * description on the UI thread. The button handlers check for administrator rights and then run
 * Apply on the checked rows, Apply on every row after a risk prompt, or Restore on every row,
 * logging each through Logger. Other handlers save the log to the desktop, start SFC or DISM in
 * the background, and forward update pause and resume to an attached MaintenancePage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Ncst.Core;

namespace Ncst.Pages
{
    /// <summary>
    /// 新机快速优化页：按分组列出优化项，支持勾选执行、一键全部执行与一键还原。
    /// 注册表写入统一走 Reg 封装。
    /// </summary>
    public partial class NewOptimizePage : Page
    {
        /// <summary>
        /// One tweak: what the list shows, when it is hidden, its default check state, and the two
        /// delegates that change the system and put it back. Items exist only in the local list
        /// inside BuildItems and in the rows built from it.
        /// </summary>
        private class Item
        {
            /// <summary>
            /// Heading the item is listed under. A null or empty value falls back to the
            /// basic-optimisation heading in BuildItems, which is why the first block of items
            /// leaves it unset.
            /// </summary>
            public string Group;
            /// <summary>
            /// Used as the checkbox text and in the log line RunItem writes before each run.
            /// BuildItems also finds the SysMain row by the "37." prefix, so renumbering that title
            /// stops the later description update.
            /// </summary>
            public string Title;
            public string Desc;       // 文字说明（灰色小字，显示在勾选项下方）
            public bool Win11Only;    // 仅 Windows 11 生效（非 Win11 自动隐藏）
            public bool LaptopOnly;   // 仅笔记本生效（台式机自动隐藏）
            public bool DefaultChecked = true;   // 默认勾选状态（False = 默认不选，需手动勾）
            /// <summary>
            /// Set by BuildItems only when Desc is non-empty, so it stays null for items without a
            /// description; the disk probe checks for null before writing to it.
            /// </summary>
            public TextBlock DescBlock;          // 动态更新用（异步磁盘检测）
            /// <summary>
            /// Called on the UI thread from RunItem, which catches and logs anything it throws. An
            /// item may still start its own background task, as the BitLocker item does.
            /// </summary>
            public Action Apply;
            /// <summary>
            /// Inverse of Apply, run for every visible row by restore-all. Some restores delete
            /// values instead of writing a default, and the page-file item's Restore does nothing.
            /// </summary>
            public Action Restore;
        }

        /// <summary>
        /// Pairs a visible checkbox with its item so the button handlers can read IsChecked and
        /// call the matching delegate. Rows exist only for items that passed the OS and laptop
        /// filters.
        /// </summary>
        private class ItemRow
        {
            public CheckBox Box;
            public Item Item;
        }

        /// <summary>
        /// Per-user Explorer Advanced key shared by the clock, widgets, Copilot button and
        /// recent-files items.
        /// </summary>
        private const string AdvKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        /// <summary>
        /// Ends in a backslash so a service name can be appended directly: ServicesKey + "WSearch"
        /// gives the WSearch service key, and the service items write its Start value.
        /// </summary>
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        /// <summary>
        /// Assigned at the end of BuildItems, before StartAsyncDiskProbe starts, so the probe
        /// callback can rewrite this item's description once the disk type is known.
        /// </summary>
        private Item _sysmainItem;           // SysMain 专属项（异步更新说明文字用）
        /// <summary>
        /// Null until AttachMaintenance is called. While it is null, the two update buttons log an
        /// error and do nothing.
        /// </summary>
        private MaintenancePage _maint;      // 更新控件联动
        /// <summary>
        /// One row per visible item, in display order; every batch run and restore walks this list
        /// from front to back.
        /// </summary>
        private readonly List<ItemRow> _rows = new List<ItemRow>();

        public NewOptimizePage()
        {
            InitializeComponent();
            InitDataDriveCombo();
            // BuildItems has to come before StartAsyncDiskProbe, because the probe's callback
            // writes to _sysmainItem.DescBlock, which only exists once the rows are built.
            BuildItems();
            // Shows the OS and machine type at once, with a placeholder where the disk type will
            // go, because reading the disk type is slow and is left to the background probe.
            UpdateHwInfoFast();
            StartAsyncDiskProbe();
        }

        // ====== 硬件适配检测（异步：硬盘类型识别放后台线程不卡 UI）======
        private void UpdateHwInfoFast()
        {
            // Any failure here, including one from the HardwareInfo lookups, is swallowed so the
            // page still opens; the banner is then left unchanged.
            try
            {
                TxtHwInfo.Text = HwInfoPrefix() + "（硬盘类型检测中…）" + HwInfoSuffix();
            }
            catch { }
        }

        /// <summary>
        /// Shared by the placeholder and the final banner text, so both start with the same OS name
        /// and machine type.
        /// </summary>
        private string HwInfoPrefix()
        {
            return "硬件适配检测：" + HardwareInfo.OsName + " · " + HardwareInfo.MachineTypeText;
        }

        /// <summary>
        /// Closing sentence of the banner. It picks the Win11 or Win10 wording from
        /// HardwareInfo.IsWin11, the same flag BuildItems uses to drop Win11-only items.
        /// </summary>
        private string HwInfoSuffix()
        {
            return " —— 台式机自动隐藏「S0 新式待机」项；" +
                   (HardwareInfo.IsWin11 ? "本机 Win11，全部条目可见。" : "本机 Win10，Win11 专属项已自动隐藏。");
        }

        /// <summary>
        /// Reads HardwareInfo.DiskTypeText on a thread-pool thread so the UI does not wait for it.
        /// The result is then marshalled back with Dispatcher.Invoke, because WPF controls may only
        /// be touched from the thread that created them.
        /// </summary>
        private void StartAsyncDiskProbe()
        {
            Task.Run(delegate
            {
                string disk;
                // A failure in disk detection is replaced with an "unknown" text, so the banner
                // still gets a final value instead of keeping the placeholder.
                try { disk = HardwareInfo.DiskTypeText; }
                catch { disk = "未知（未能识别）"; }

                // The outer catch keeps an exception thrown by Invoke itself from escaping the
                // background task; the task then ends silently.
                try
                {
                    Dispatcher.Invoke((Action)delegate
                    {
                        // The final banner is the prefix, " · ", the disk text and the suffix,
                        // replacing the placeholder that sat between the same prefix and suffix.
                        // Each UI write has its own try, so a failure here does not skip the
                        // SysMain update below.
                        try { TxtHwInfo.Text = HwInfoPrefix() + " · " + disk + HwInfoSuffix(); } catch { }
                        try
                        {
                            // Both checks are needed: the field is null if no title starts with
                            // "37.", and DescBlock is null if that item had no description.
                            if (_sysmainItem != null && _sysmainItem.DescBlock != null)
                                _sysmainItem.DescBlock.Text = "自动识别硬盘：纯固态 SSD 设为「手动」；机械硬盘保持「自动」不做优化。本机硬盘：" + disk;
                        }
                        catch { }
                    });
                }
                catch { }
            });
        }

        // ====== 存储盘迁移：非系统盘下拉框初始化 ======
        private void InitDataDriveCombo()
        {
            // Every path leaves one item selected. An empty Tag marks the skip entries, which
            // SelectedDataDrive turns into null so that the migration step only logs a warning.
            try
            {
                List<DriveInfo> drives = ShellFolder.NonSystemFixedDrives();
                // With no non-system fixed drives, the box gets a single disabled skip entry, so
                // the user cannot pick a target.
                if (drives.Count == 0)
                {
                    CmbDataDrive.Items.Add(new ComboBoxItem { Content = "（仅 C 盘，无其它磁盘，自动跳过）", Tag = "" });
                    CmbDataDrive.SelectedIndex = 0;
                    CmbDataDrive.IsEnabled = false;
                    return;
                }
                foreach (DriveInfo d in drives)
                {
                    // Converts free bytes to GiB: 268435456000 bytes / 1024³ = 250.0, which the
                    // "0" format shows as "250", rounded to a whole number.
                    double freeGb = d.AvailableFreeSpace / 1024.0 / 1024.0 / 1024.0;
                    // The label drops the trailing backslash from the drive name, so "D:\" is
                    // shown as "D:", followed by an ideographic space and the free GB. The Tag
                    // keeps the root path "D:\", which is what RedirectAll receives.
                    CmbDataDrive.Items.Add(new ComboBoxItem
                    {
                        Content = d.Name.TrimEnd('\\') + "\u3000剩余 " + freeGb.ToString("0") + " GB",
                        Tag = d.RootDirectory.FullName
                    });
                }
                // The first drive is preselected, so the migration item has a target even if the
                // user never touches the box.
                CmbDataDrive.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // On an enumeration error, the box falls back to the same disabled skip state as a
                // single-drive machine, and the error is only logged.
                Logger.Warn("磁盘枚举失败：" + ex.Message);
                CmbDataDrive.Items.Add(new ComboBoxItem { Content = "（枚举失败，自动跳过）", Tag = "" });
                CmbDataDrive.SelectedIndex = 0;
                CmbDataDrive.IsEnabled = false;
            }
        }

        private string SelectedDataDrive()
        {
            ComboBoxItem item = CmbDataDrive.SelectedItem as ComboBoxItem;
            // Convert.ToString turns a null Tag into an empty string, and the next line maps both
            // null and empty to null, the single "no target" signal that RunMigrateStorage tests.
            string v = item == null ? null : Convert.ToString(item.Tag);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        /// <summary>
        /// Backs the storage-migration item in both directions. Restore ignores the combo box and
        /// has ShellFolder put the known folders back under the user profile; apply needs a
        /// selected drive and redirects to it.
        /// </summary>
        private void RunMigrateStorage(bool restore)
        {
            if (restore)
            {
                Logger.Info("—— 还原「新内容保存位置」到 C 盘用户目录 ——");
                // The returned count is only logged; a restore of zero folders is not treated as a
                // failure.
                int done = ShellFolder.RestoreDefaults();
                Logger.Ok("已还原 " + done.ToString() + " 个文件夹的默认保存位置（原有文件未移动）");
                return;
            }

            string drv = SelectedDataDrive();
            // Null covers the single-drive, enumeration-failure and no-selection cases alike, and
            // all of them end with a warning rather than an error.
            if (drv == null)
            {
                Logger.Warn("未检测到 C 盘以外的固定磁盘（单 C 盘机型），已跳过存储位置迁移 —— 只改新内容保存位置、不动任何现有文件");
                return;
            }
            Logger.Info("—— 把新内容保存位置迁移到 " + drv + " ——");
            // moved is the number of folders redirected. Zero is reported as a failure that points
            // the user to the earlier log lines.
            int moved = ShellFolder.RedirectAll(drv);
            if (moved > 0)
                Logger.Ok("存储位置已迁移 " + moved.ToString() + " 项："
                    + "今后新下载/新文档/新图片/新音乐/新视频都保存到 " + drv + "（已有文件仍在原处，不会移动）");
            else
                Logger.Err("存储位置迁移未成功，请查看上方日志");
        }

        /// <summary>
        /// Declares every tweak in display order and then turns the list into UI. Items that fail
        /// the Win11 or laptop filter are dropped, a header is inserted whenever the group name
        /// changes, and each remaining item gets a checkbox, a row in _rows and, if it has one, a
        /// description block. Headers depend on adjacency, so the items of one group must stay
        /// together in the list or the header repeats.
        /// </summary>
        private void BuildItems()
        {
            List<Item> all = new List<Item>();

            // ===== 基础优化 =====
            all.Add(new Item
            {
                Title = "关闭系统休眠（释放 C 盘数GB休眠文件 hiberfil.sys）",
                Apply = () => Cmd.Run("powercfg", "/h off"),
                Restore = () => Cmd.Run("powercfg", "/h on")
            });
            // Fast startup is controlled by HiberbootEnabled under the Session Manager Power key;
            // apply writes 0 and restore writes 1.
            all.Add(new Item
            {
                Title = "关闭快速启动（避免关机后偶发无法开机/驱动异常）",
                Apply = () => Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Power", "HiberbootEnabled", 0, RegistryValueKind.DWord),
                Restore = () => Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Power", "HiberbootEnabled", 1, RegistryValueKind.DWord)
            });

            // Both values sit under the same Policies\System key. Restore writes 5 and 1 back
            // instead of deleting them.
            all.Add(new Item
            {
                Title = "UAC 通知调至最低（不再弹管理员确认黑屏）",
                Apply = () => { Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "ConsentPromptBehaviorAdmin", 0, RegistryValueKind.DWord); Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "PromptOnSecureDesktop", 0, RegistryValueKind.DWord); },
                Restore = () => { Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "ConsentPromptBehaviorAdmin", 5, RegistryValueKind.DWord); Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "PromptOnSecureDesktop", 1, RegistryValueKind.DWord); }
            });
            // Apply writes VisualFXSetting 2 and restore writes 0. Item 43-B writes the same
            // values, so ticking both has the same effect on this value as ticking one.
            all.Add(new Item
            {
                Title = "视觉效果调为【最佳性能】（关闭动画/透明特效，老机提速明显）",
                Apply = () => Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects", "VisualFXSetting", 2, RegistryValueKind.DWord),
                Restore = () => Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects", "VisualFXSetting", 0, RegistryValueKind.DWord)
            });
            // Two separate switches, one under GameConfigStore and one under GameDVR, are both set
            // to 0; restore sets both to 1.
            all.Add(new Item
            {
                Title = "关闭 Xbox Game Bar 后台录制（游戏录像占用，释放性能）",
                Apply = () => { Reg.Set(Registry.CurrentUser, @"System\GameConfigStore", "GameDVR_Enabled", 0, RegistryValueKind.DWord); Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\GameDVR", "AppCaptureEnabled", 0, RegistryValueKind.DWord); },
                Restore = () => { Reg.Set(Registry.CurrentUser, @"System\GameConfigStore", "GameDVR_Enabled", 1, RegistryValueKind.DWord); Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\GameDVR", "AppCaptureEnabled", 1, RegistryValueKind.DWord); }
            });
            // Apply creates a machine policy value, and restore deletes it instead of writing 0,
            // so the policy returns to not configured.
            all.Add(new Item
            {
                Title = "禁用 OneDrive（新机基本不用，防自动上传）",
                Apply = () => Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\OneDrive", "DisableFileSyncNGSC", 1, RegistryValueKind.DWord),
                Restore = () => Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\OneDrive", "DisableFileSyncNGSC")
            });
            // Writes Disabled directly under the error-reporting key. Item 39 separately sets the
            // WerSvc service to manual, and the two items do not depend on each other.
            all.Add(new Item
            {
                Title = "禁用 Windows 错误报告 WER（不再上传错误信息）",
                Apply = () => Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\Windows Error Reporting", "Disabled", 1, RegistryValueKind.DWord),
                Restore = () => Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\Windows Error Reporting", "Disabled", 0, RegistryValueKind.DWord)
            });
            // Start 4 is the disabled start type, per the inline comment, and restore writes 2.
            // Item 37 writes the same Start value based on disk type; in a run-all it comes later
            // in _rows, so its value is the one left in place.
            all.Add(new Item
            {
                Title = "关闭 SysMain(Superfetch) 预读服务（固态硬盘无需，老机提速）",
                Apply = () => Reg.Set(Registry.LocalMachine, ServicesKey + "SysMain", "Start", 4, RegistryValueKind.DWord),   // 设为禁用
                Restore = () => Reg.Set(Registry.LocalMachine, ServicesKey + "SysMain", "Start", 2, RegistryValueKind.DWord)
            });
            // Same Start-value pattern as SysMain, applied to the WSearch service key built from
            // ServicesKey.
            all.Add(new Item
            {
                Title = "禁用 Windows Search 索引服务（机械盘狂读盘终结者）",
                Apply = () => Reg.Set(Registry.LocalMachine, ServicesKey + "WSearch", "Start", 4, RegistryValueKind.DWord),   // 设为禁用
                Restore = () => Reg.Set(Registry.LocalMachine, ServicesKey + "WSearch", "Start", 2, RegistryValueKind.DWord)
            });
            // Per-user value under AdvKey. The item is not flagged Win11Only, so it is listed on
            // every OS.
            all.Add(new Item
            {
                Title = "任务栏时钟显示秒数（Win11 24H2+ 支持）",
                Apply = () => Reg.Set(Registry.CurrentUser, AdvKey, "ShowSecondsInSystemClock", 1, RegistryValueKind.DWord),
                Restore = () => Reg.Set(Registry.CurrentUser, AdvKey, "ShowSecondsInSystemClock", 0, RegistryValueKind.DWord)
            });

            // Restore deletes the policy value, so driver exclusion returns to not configured
            // rather than being explicitly off.
            all.Add(new Item
            {
                Title = "系统更新不再包含驱动程序（防止自动更新显卡/BIOS 驱动翻车）",
                Apply = () => Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate", "ExcludeWUDriversInQualityUpdate", 1, RegistryValueKind.DWord),
                Restore = () => Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate", "ExcludeWUDriversInQualityUpdate")
            });
            // The three accessibility Flags values are written with RegistryValueKind.String.
            // Apply and restore each write one fixed number per key, and the two sets differ only
            // in those numbers.
            all.Add(new Item
            {
                Title = "关闭粘滞键/筛选键弹窗提示（Shift 连按不再弹窗）",
                Apply = () => { Reg.Set(Registry.CurrentUser, @"Control Panel\Accessibility\StickyKeys", "Flags", 506, RegistryValueKind.String); Reg.Set(Registry.CurrentUser, @"Control Panel\Accessibility\ToggleKeys", "Flags", 58, RegistryValueKind.String); Reg.Set(Registry.CurrentUser, @"Control Panel\Accessibility\Keyboard Response", "Flags", 122, RegistryValueKind.String); },
                Restore = () => { Reg.Set(Registry.CurrentUser, @"Control Panel\Accessibility\StickyKeys", "Flags", 510, RegistryValueKind.String); Reg.Set(Registry.CurrentUser, @"Control Panel\Accessibility\ToggleKeys", "Flags", 62, RegistryValueKind.String); Reg.Set(Registry.CurrentUser, @"Control Panel\Accessibility\Keyboard Response", "Flags", 126, RegistryValueKind.String); }
            });

            all.Add(new Item
            {
                Title = "关闭诊断与遥测（诊断数据 / 反馈频率 / 兼容性上报 / 广告 ID / 输入法词频上传）",
                Apply = () =>
                {
                    // Combines policy values, per-user privacy values, service start types and
                    // scheduled tasks. Several of these writes are repeated by items 32, 34 and
                    // 35, so ticking those items as well writes the same values again.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "DoNotShowFeedbackNotifications", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 0, RegistryValueKind.DWord);
                    // Three services are set to Start 4, the same disabled value the SysMain and
                    // WSearch items use.
                    Reg.Set(Registry.LocalMachine, ServicesKey + @"DiagTrack", "Start", 4, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, ServicesKey + @"dmwappushservice", "Start", 4, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, ServicesKey + @"diagnosticshub.standardcollector.service", "Start", 4, RegistryValueKind.DWord);

                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Privacy", "TailoredExperiencesWithDiagnosticDataEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Siuf\Rules", "NumberOfSIUFInPeriod", 0, RegistryValueKind.DWord);
                    // Setting NumberOfSIUFInPeriod to 0 together with deleting PeriodInNanoSeconds
                    // is the same pair that item 34 writes.
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Siuf\Rules", "PeriodInNanoSeconds");

                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", 1, RegistryValueKind.DWord);

                    // One cmd.exe call chains sc stop and five schtasks changes with '&', so each
                    // command runs even if the one before it fails. The task paths are quoted
                    // because they contain spaces.
                    Cmd.Run("cmd.exe", @"/c sc stop DiagTrack & schtasks /change /tn ""\Microsoft\Windows\Application Experience\Microsoft Compatibility Appraiser"" /disable & schtasks /change /tn ""\Microsoft\Windows\Application Experience\ProgramDataUpdater"" /disable & schtasks /change /tn ""\Microsoft\Windows\Customer Experience Improvement Program\Consolidator"" /disable & schtasks /change /tn ""\Microsoft\Windows\Customer Experience Improvement Program\UsbCeip"" /disable & schtasks /change /tn ""\Microsoft\Windows\Windows Error Reporting\QueueReporting"" /disable");
                    Logger.Ok("诊断与遥测已关闭（诊断服务 + CEIP 计划任务 + 反馈频率 + 广告 ID + 输入法词频上传）");
                },
                Restore = () =>
                {
                    // Restore deletes the policy values and writes the service start types back: 2
                    // for DiagTrack and 3 for the other two. It also removes the whole Siuf\Rules
                    // key instead of only the values apply touched.
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowTelemetry");
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "DoNotShowFeedbackNotifications");
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, ServicesKey + @"DiagTrack", "Start", 2, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, ServicesKey + @"dmwappushservice", "Start", 3, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, ServicesKey + @"diagnosticshub.standardcollector.service", "Start", 3, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Privacy", "TailoredExperiencesWithDiagnosticDataEnabled");
                    Reg.DeleteKey(Registry.CurrentUser, @"Software\Microsoft\Siuf\Rules");
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", 0, RegistryValueKind.DWord);
                    // Re-enables the same five tasks but does not start DiagTrack; the service
                    // only comes back through its Start value.
                    Cmd.Run("cmd.exe", @"/c schtasks /change /tn ""\Microsoft\Windows\Application Experience\Microsoft Compatibility Appraiser"" /enable & schtasks /change /tn ""\Microsoft\Windows\Application Experience\ProgramDataUpdater"" /enable & schtasks /change /tn ""\Microsoft\Windows\Customer Experience Improvement Program\Consolidator"" /enable & schtasks /change /tn ""\Microsoft\Windows\Customer Experience Improvement Program\UsbCeip"" /enable & schtasks /change /tn ""\Microsoft\Windows\Windows Error Reporting\QueueReporting"" /enable");
                    Logger.Ok("诊断与遥测已恢复系统默认");
                }
            });

            all.Add(new Item
            {
                Title = "关闭 VBS 内存隔离/内核虚拟化（老机游戏帧数提升，需重启生效）",
                Apply = () =>
                {
                    // Two DeviceGuard values and the boot-configuration hypervisor launch type
                    // change together, and restore undoes all three, setting the launch type back
                    // to auto. Both directions log a warning because nothing applies until a
                    // reboot.
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\DeviceGuard", "EnableVirtualizationBasedSecurity", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity", "Enabled", 0, RegistryValueKind.DWord);
                    Cmd.Run("bcdedit", @"/set hypervisorlaunchtype off");
                    Logger.Warn("VBS/内存完整性已关闭，重启电脑后生效（系统信息-内核虚拟化将显示未启用）");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\DeviceGuard", "EnableVirtualizationBasedSecurity", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity", "Enabled", 1, RegistryValueKind.DWord);
                    Cmd.Run("bcdedit", @"/set hypervisorlaunchtype auto");
                    Logger.Warn("VBS 已恢复开启，重启电脑后生效");
                }
            });

            all.Add(new Item
            {
                Title = "关闭传递优化（禁止后台 P2P 上传/下载，省带宽省流量）",
                Apply = () =>
                {
                    // DODownloadMode 0 is written both as a policy and in the Config key. Restore
                    // deletes both, so the system falls back to its default mode.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DeliveryOptimization", "DODownloadMode", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\DeliveryOptimization\Config", "DODownloadMode", 0, RegistryValueKind.DWord);
                    Logger.Ok("传递优化已关闭：更新只从微软官方服务器下载，不再向其它电脑 P2P 上传");
                },
                Restore = () =>
                {
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DeliveryOptimization", "DODownloadMode");
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\DeliveryOptimization\Config", "DODownloadMode");
                    Logger.Ok("传递优化已恢复系统默认");
                }
            });

            all.Add(new Item
            {
                Title = "关闭磁盘加密 / BitLocker 设备加密（防丢数据 + 提速，后台稳跑）",
                Apply = () =>
                {
                    // Apply works in two phases: first a synchronous policy write that blocks
                    // future automatic device encryption, then a background check of drive C that
                    // may start decryption.
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\BitLocker", "PreventDeviceEncryption", 1, RegistryValueKind.DWord);
                    Logger.Ok("已阻止系统今后自动启用设备加密（新机/重装后不会再自动上锁、不再丢恢复密钥）");
                    // manage-bde can be slow, so the status query runs on a thread-pool thread
                    // with a 60000 ms timeout. RunItem returns before it finishes, and any
                    // exception from it is logged as a skipped check.
                    Task.Run(delegate
                    {
                        try
                        {
                            string r = Cmd.Run("manage-bde", "-status C:", 60000);
                            // The status text is matched in both Chinese and English. A decrypted
                            // match wins; an encrypted match or a null result starts decryption.
                            // Output containing "Fully Decrypted" only logs, while output
                            // containing "Encryption in Progress" sets enc and launches manage-bde
                            // -off C:.
                            bool dec = r != null && (r.Contains("完全解密") || r.Contains("Fully Decrypted"));
                            bool enc = r != null && (r.Contains("已加密") || r.Contains("加密中") || r.Contains("Encrypted")
                                                     || r.Contains("Encryption in Progress"));
                            if (dec)
                                Logger.Ok("C 盘当前未加密，无需解密（已阻止今后自动加密）");
                            else if (enc || r == null)
                            {
                                Logger.Warn("检测到 C 盘处于加密 / 加密中状态，正在后台启动解密（耗时视磁盘容量，可继续其它操作）…");
                                // Decryption starts without a window, without the shell, and
                                // without anyone waiting on it. The page only logs that it is
                                // running, so progress has to be checked outside this page.
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                                {
                                    FileName = "manage-bde.exe",
                                    Arguments = "-off C:",
                                    UseShellExecute = false,
                                    CreateNoWindow = true
                                });
                                Logger.Ok("解密任务已在后台运行（任务管理器可见 manage-bde 进程），完成后 C 盘显示「完全解密」");
                            }
                            else
                                Logger.Warn("未能确认加密状态，已仅阻止今后自动加密；如需解密请到「此电脑 → C盘 → 右键 管理 BitLocker」关闭");
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("磁盘加密检测跳过（部分家庭版无此组件）：" + ex.Message);
                        }
                    });
                },
                Restore = () =>
                {
                    // Restore only deletes the prevention policy; it does not re-encrypt a drive
                    // that apply decrypted.
                    Reg.DeleteValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\BitLocker", "PreventDeviceEncryption");
                    Logger.Warn("已恢复系统默认（今后满足条件的设备可能再次自动启用加密）");
                }
            });

            // Goes through RunMigrateStorage, so the combo box selection is read when the item
            // runs, not when the list is built.
            all.Add(new Item
            {
                Title = "把新内容保存位置改到非系统盘（下载/文档/图片/音乐/视频；单 C 盘自动跳过）",
                Apply = () => RunMigrateStorage(false),
                Restore = () => RunMigrateStorage(true)
            });

            all.Add(new Item
            {
                Title = "关闭小组件 / 资讯（Win11 任务栏小组件 + Win10 新闻和兴趣）",
                Apply = () =>
                {
                    // Taskbar, feeds and policy values are written together, so one item covers
                    // both the Win11 widgets button and the Win10 news feed.
                    Reg.Set(Registry.CurrentUser, AdvKey, "TaskbarDa", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Feeds", "ShellFeedsTaskbarViewMode", 2, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Dsh", "AllowNewsAndInterests", 0, RegistryValueKind.DWord);
                    Logger.Ok("小组件 / 新闻资讯已关闭（任务栏按钮隐藏 + 组策略禁用）");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, AdvKey, "TaskbarDa", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Feeds", "ShellFeedsTaskbarViewMode", 0, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Dsh", "AllowNewsAndInterests");
                    Logger.Ok("小组件已恢复系统默认");
                }
            });

            all.Add(new Item
            {
                Title = "关闭搜索（隐藏任务栏搜索框 + 关闭 Bing 联网搜索建议与搜索历史）",
                Apply = () =>
                {
                    // SearchboxTaskbarMode 0 hides the box and restore writes 2. On restore the
                    // suggestions policy is deleted, while the two SearchSettings values are set
                    // back to 1.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Search", "SearchboxTaskbarMode", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Policies\Microsoft\Windows\Explorer", "DisableSearchBoxSuggestions", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\SearchSettings", "IsDynamicSearchBoxEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\SearchSettings", "IsDeviceSearchHistoryEnabled", 0, RegistryValueKind.DWord);
                    Logger.Ok("任务栏搜索框已隐藏，Bing 网络搜索建议与搜索历史已关闭");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Search", "SearchboxTaskbarMode", 2, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Policies\Microsoft\Windows\Explorer", "DisableSearchBoxSuggestions");
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\SearchSettings", "IsDynamicSearchBoxEnabled", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\SearchSettings", "IsDeviceSearchHistoryEnabled", 1, RegistryValueKind.DWord);
                    Logger.Ok("任务栏搜索框已恢复显示，搜索建议已恢复默认");
                }
            });

            all.Add(new Item
            {
                Title = "关闭系统通知（通知横幅 / 锁屏通知 / 通知声音，防打扰）",
                Apply = () =>
                {
                    // ToastEnabled is set per user. On restore the two notification settings are
                    // deleted instead of being written to 1.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\PushNotifications", "ToastEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings", "NOC_GLOBAL_SETTING_ALLOW_TOASTS_ABOVE_LOCK", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings", "NOC_GLOBAL_SETTING_ALLOW_NOTIFICATION_SOUND", 0, RegistryValueKind.DWord);
                    Logger.Ok("系统通知已关闭（横幅 / 锁屏通知 / 通知声音）");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\PushNotifications", "ToastEnabled", 1, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings", "NOC_GLOBAL_SETTING_ALLOW_TOASTS_ABOVE_LOCK");
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings", "NOC_GLOBAL_SETTING_ALLOW_NOTIFICATION_SOUND");
                    Logger.Ok("系统通知已恢复系统默认");
                }
            });

            all.Add(new Item
            {
                Title = "关闭广告与推荐（开始菜单推荐 / 锁屏资讯 / 设置建议 / 个性化广告 ID / 通知建议）",
                Apply = () =>
                {
                    // Apply and restore each declare their own copy of this key and name list. A
                    // name added to one array must also be added to the other, or restore will not
                    // undo it.
                    string cdm = @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager";
                    string[] contentIds = { "SubscribedContent-310093Enabled", "SubscribedContent-338387Enabled",
                                   "SubscribedContent-338388Enabled", "SubscribedContent-338389Enabled",
                                   "SubscribedContent-338393Enabled", "SubscribedContent-338394Enabled",
                                   "SubscribedContent-353694Enabled", "SubscribedContent-353696Enabled",
                                   "SubscribedContent-353698Enabled", "SubscribedContent-353958Enabled" };
                    // Every name in the array is written as DWORD 0 under cdm, followed by the
                    // five named switches.
                    foreach (string k in contentIds) Reg.Set(Registry.CurrentUser, cdm, k, 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, cdm, "SystemPaneSuggestionsEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, cdm, "SilentInstalledAppsEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, cdm, "SoftLandingEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, cdm, "RotatingLockScreenEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, cdm, "RotatingLockScreenOverlayEnabled", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\CloudContent", "DisableWindowsSpotlightFeatures", 1, RegistryValueKind.DWord);
                    // Same AdvertisingInfo value the telemetry item writes; both use 0 to apply
                    // and 1 to restore.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 0, RegistryValueKind.DWord);
                    Logger.Ok("广告与推荐已关闭（开始菜单/设置/锁屏/通知 + 个性化广告 ID）");
                },
                Restore = () =>
                {
                    string cdm = @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager";
                    string[] contentIds = { "SubscribedContent-310093Enabled", "SubscribedContent-338387Enabled",
                                   "SubscribedContent-338388Enabled", "SubscribedContent-338389Enabled",
                                   "SubscribedContent-338393Enabled", "SubscribedContent-338394Enabled",
                                   "SubscribedContent-353694Enabled", "SubscribedContent-353696Enabled",
                                   "SubscribedContent-353698Enabled", "SubscribedContent-353958Enabled" };
                    // Restore deletes every value apply wrote under cdm instead of setting it to
                    // 1, leaving the system to use its own defaults.
                    foreach (string k in contentIds) Reg.DeleteValue(Registry.CurrentUser, cdm, k);
                    Reg.DeleteValue(Registry.CurrentUser, cdm, "SystemPaneSuggestionsEnabled");
                    Reg.DeleteValue(Registry.CurrentUser, cdm, "SilentInstalledAppsEnabled");
                    Reg.DeleteValue(Registry.CurrentUser, cdm, "SoftLandingEnabled");
                    Reg.DeleteValue(Registry.CurrentUser, cdm, "RotatingLockScreenEnabled");
                    Reg.DeleteValue(Registry.CurrentUser, cdm, "RotatingLockScreenOverlayEnabled");
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\CloudContent", "DisableWindowsSpotlightFeatures");
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 1, RegistryValueKind.DWord);
                    Logger.Ok("广告与推荐已恢复系统默认");
                }
            });

            all.Add(new Item
            {
                Title = "资源管理器不记录「最近使用的文件 / 常用文件夹」（护隐私 + 提速）",
                Apply = () =>
                {
                    // Three per-user values under AdvKey are set to 0 by apply and back to 1 by
                    // restore.
                    Reg.Set(Registry.CurrentUser, AdvKey, "ShowRecent", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, AdvKey, "ShowFrequent", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, AdvKey, "Start_TrackDocs", 0, RegistryValueKind.DWord);
                    Logger.Ok("资源管理器已不再记录最近使用文件/常用文件夹");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, AdvKey, "ShowRecent", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, AdvKey, "ShowFrequent", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, AdvKey, "Start_TrackDocs", 1, RegistryValueKind.DWord);
                    Logger.Ok("资源管理器最近记录已恢复默认");
                }
            });

            // Per-user AutoplayHandlers switch: 1 disables autoplay and restore writes 0.
            all.Add(new Item
            {
                Title = "关闭自动播放（插入 U 盘 / 光盘不再自动弹窗运行）",
                Apply = () => Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers", "DisableAutoplay", 1, RegistryValueKind.DWord),
                Restore = () => Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers", "DisableAutoplay", 0, RegistryValueKind.DWord)
            });

            all.Add(new Item
            {
                Title = "开启存储感知（每天自动清理临时文件/回收站，防 C 盘变红）",
                Apply = () =>
                {
                    // Apply sets each of the four numbered values under StoragePolicy to 1.
                    // Restore writes only "01", back to 0.
                    string sp = @"Software\Microsoft\Windows\CurrentVersion\StorageSense\Parameters\StoragePolicy";
                    Reg.Set(Registry.CurrentUser, sp, "01", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, sp, "04", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, sp, "08", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, sp, "32", 1, RegistryValueKind.DWord);
                    Logger.Ok("存储感知已开启（每天自动清理临时文件与回收站）");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\StorageSense\Parameters\StoragePolicy", "01", 0, RegistryValueKind.DWord);
                    Logger.Ok("存储感知已关闭（恢复系统默认）");
                }
            });

            // ====== Win11 专属功能（非 Win11 自动隐藏）======
            // Copilot 隐藏 ≠ 关闭。本项通过组策略 + 注册表双重关闭 Copilot，
            // 才能让任务栏按钮不见、后台 AI 数据处理停掉。
            all.Add(new Item
            {
                Group = "Win11 专属功能",
                Win11Only = true,
                Title = "28. 彻底禁用任务栏 Copilot（关闭后台，非仅隐藏图标）",
                Desc = "组策略+注册表双重关闭 Windows Copilot，并移除任务栏按钮、关闭 AI 数据后台处理；可一键还原开启。",
                Apply = () =>
                {
                    // The Copilot policy is written under both the user and the machine hive, and
                    // the button value and the AI-analysis policy are set alongside it.
                    Reg.Set(Registry.CurrentUser, @"Software\Policies\Microsoft\Windows\WindowsCopilot", "TurnOffWindowsCopilot", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsCopilot", "TurnOffWindowsCopilot", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, AdvKey, "ShowCopilotButton", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsAI", "DisableAIDataAnalysis", 1, RegistryValueKind.DWord);
                    // 尝试移除 Copilot 应用包
                    Cmd.RunPowerShell("Get-AppxPackage *Copilot* | Remove-AppxPackage -ErrorAction SilentlyContinue");
                    Logger.Ok("Copilot 已彻底禁用（策略关闭 + 任务栏按钮移除 + AI 后台数据处理关闭）");
                },
                Restore = () =>
                {
                    // Restore deletes both policy values and the AI-analysis policy but sets the
                    // button value back to 1. It does not reinstall the Appx package that apply
                    // removed.
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Policies\Microsoft\Windows\WindowsCopilot", "TurnOffWindowsCopilot");
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsCopilot", "TurnOffWindowsCopilot");
                    Reg.Set(Registry.CurrentUser, AdvKey, "ShowCopilotButton", 1, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsAI", "DisableAIDataAnalysis");
                    Logger.Ok("Copilot 已恢复系统默认");
                }
            });

            // Listed only when both Win11Only and LaptopOnly pass, that is on a Win11 laptop. It
            // is unchecked by default, so only an explicit tick or the run-all button applies it.
            all.Add(new Item
            {
                Group = "Win11 专属功能",
                Win11Only = true,
                LaptopOnly = true,
                Title = "29. 关闭 S0 新式待机（切换传统 S3 睡眠）",
                DefaultChecked = false,   // 高风险项：默认不选，需明知硬件支持 S3 再手动勾
                Desc = "⚠ 风险项：部分笔记本硬件本身不支持 S3，执行后可能睡眠异常（唤不醒/掉电）。仅确认硬件支持时勾选；台式机已自动隐藏。需重启生效。",
                Apply = () =>
                {
                    // 真正写 PlatformAoAcOverride=0 才是关掉 S0 的开关
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Power", "PlatformAoAcOverride", 0, RegistryValueKind.DWord);
                    Logger.Warn("已关闭 S0 新式待机（PlatformAoAcOverride=0），重启后切换为传统 S3 睡眠；若睡眠异常请立即执行还原");
                },
                Restore = () =>
                {
                    // Restore deletes PlatformAoAcOverride, so the system's default standby mode
                    // applies again after a reboot.
                    Reg.DeleteValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Power", "PlatformAoAcOverride");
                    Logger.Ok("已恢复系统默认待机方式（S0），重启后生效");
                }
            });

            all.Add(new Item
            {
                Group = "Win11 专属功能",
                Win11Only = true,
                Title = "30. 关闭锁屏界面相机快捷启动按钮",
                Desc = "移除锁屏右下角相机按钮，防止未登录状态下调用摄像头（等效组策略「阻止启用锁定屏幕相机」）。",
                Apply = () =>
                {
                    // Machine policy value; restore deletes it and, unlike apply, logs nothing.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\Personalization", "NoLockScreenCamera", 1, RegistryValueKind.DWord);
                    Logger.Ok("锁屏相机快捷按钮已关闭");
                },
                Restore = () => Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\Personalization", "NoLockScreenCamera")
            });

            // ====== 隐私收集增强 ======
            all.Add(new Item
            {
                Group = "隐私收集增强",
                Title = "31. 关闭联机语音识别（保留本机离线语音）",
                Desc = "不再把语音上传云端识别；本机离线语音识别（语音输入/听写基础功能）仍可正常使用。",
                Apply = () =>
                {
                    // Only HasAccepted changes; restore writes 1 instead of deleting it.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Speech_OneCore\Settings\OnlineSpeechPrivacy", "HasAccepted", 0, RegistryValueKind.DWord);
                    Logger.Ok("联机语音识别已关闭（本机离线语音不受影响）");
                },
                Restore = () => Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Speech_OneCore\Settings\OnlineSpeechPrivacy", "HasAccepted", 1, RegistryValueKind.DWord)
            });
            all.Add(new Item
            {
                Group = "隐私收集增强",
                Title = "32. 关闭墨迹书写与键入个性化（停止上传打字/手写数据）",
                Desc = "不再收集上传键盘输入、手写笔迹样本用于个性化词库与联系人采集。",
                Apply = () =>
                {
                    // The first two values repeat what the telemetry item writes. HarvestContacts
                    // and AcceptedPrivacyPolicy are specific to this item, and restore deletes the
                    // latter.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", 1, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization\TrainedDataStore", "HarvestContacts", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Personalization\Settings", "AcceptedPrivacyPolicy", 0, RegistryValueKind.DWord);
                    Logger.Ok("墨迹/键入个性化数据收集已关闭");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitTextCollection", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization", "RestrictImplicitInkCollection", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\InputPersonalization\TrainedDataStore", "HarvestContacts", 1, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Personalization\Settings", "AcceptedPrivacyPolicy");
                    Logger.Ok("墨迹/键入个性化已恢复系统默认");
                }
            });
            all.Add(new Item
            {
                Group = "隐私收集增强",
                Title = "33. 关闭剪贴板跨设备云同步（本机剪贴板保留可用）",
                Desc = "不再把剪贴板内容上传微软账号跨设备同步；本机复制粘贴、剪贴板历史完全不受影响。",
                Apply = () =>
                {
                    // The cross-device policy is machine-wide, while the two Clipboard values are
                    // per user. Restore deletes the policy and EnableCloudClipboard but writes
                    // CloudClipboardAutomaticUpload back as 1.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\System", "AllowCrossDeviceClipboard", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Clipboard", "CloudClipboardAutomaticUpload", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Clipboard", "EnableCloudClipboard", 0, RegistryValueKind.DWord);
                    Logger.Ok("剪贴板跨设备云同步已关闭（本机剪贴板正常可用）");
                },
                Restore = () =>
                {
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\System", "AllowCrossDeviceClipboard");
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Clipboard", "CloudClipboardAutomaticUpload", 1, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Clipboard", "EnableCloudClipboard");
                    Logger.Ok("剪贴板云同步已恢复系统默认");
                }
            });
            all.Add(new Item
            {
                Group = "隐私收集增强",
                Title = "34. 关闭反馈中心弹窗、禁止定期用户反馈提示",
                Desc = "不再弹出「对 Windows 的反馈」提示，也不再周期性请求提交反馈。",
                Apply = () =>
                {
                    // Same Siuf pair and feedback policy as the telemetry item. Restore removes
                    // the whole Siuf\Rules key.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Siuf\Rules", "NumberOfSIUFInPeriod", 0, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Siuf\Rules", "PeriodInNanoSeconds");
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "DoNotShowFeedbackNotifications", 1, RegistryValueKind.DWord);
                    Logger.Ok("反馈中心弹窗与定期反馈提示已关闭");
                },
                Restore = () =>
                {
                    Reg.DeleteKey(Registry.CurrentUser, @"Software\Microsoft\Siuf\Rules");
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "DoNotShowFeedbackNotifications");
                    Logger.Ok("反馈提示已恢复系统默认");
                }
            });
            all.Add(new Item
            {
                Group = "隐私收集增强",
                Title = "35. 关闭设备使用情况遥测，DiagTrack 诊断服务改为手动",
                Desc = "停止上传设备名称/使用习惯等遥测；DiagTrack 设为「手动」而非禁用，兼顾隐私与系统兼容性。",
                Apply = () =>
                {
                    // Sets DiagTrack to 3 (manual) and stops it now. The telemetry item earlier in
                    // the list sets the same service to 4, so a run-all leaves it at 3.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowDeviceNameInTelemetry", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\DiagTrack", "Start", 3, RegistryValueKind.DWord);
                    // '2>nul' discards any error text that net stop writes, so only the command's
                    // other output remains.
                    Cmd.Run("cmd.exe", "/c net stop DiagTrack 2>nul");
                    Logger.Ok("设备使用情况遥测已关闭，DiagTrack 已设为手动启动");
                },
                Restore = () =>
                {
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\DataCollection", "AllowDeviceNameInTelemetry");
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\DiagTrack", "Start", 2, RegistryValueKind.DWord);
                    Logger.Ok("设备遥测与 DiagTrack 已恢复系统默认");
                }
            });
            all.Add(new Item
            {
                Group = "隐私收集增强",
                Title = "36. 关闭客户体验改善计划 CEIP 全部子项",
                Desc = "关闭 SQM 客户体验改善计划的本地与策略开关，不再上报使用统计信息。",
                Apply = () =>
                {
                    // Both the local and the policy CEIPEnable are set to 0; restore writes the
                    // local one back as 1 and deletes the policy.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\SQMClient\Windows", "CEIPEnable", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\SQMClient\Windows", "CEIPEnable", 0, RegistryValueKind.DWord);
                    Logger.Ok("客户体验改善计划（CEIP）已全部关闭");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\SQMClient\Windows", "CEIPEnable", 1, RegistryValueKind.DWord);
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\SQMClient\Windows", "CEIPEnable");
                    Logger.Ok("CEIP 已恢复系统默认");
                }
            });

            // ====== 后台服务 & 开关机性能 ======
            all.Add(new Item
            {
                Group = "后台服务 & 开关机性能",
                Title = "37. SysMain（原 Superfetch）按硬盘类型智能优化",
                Desc = "自动识别硬盘：纯固态 SSD 设为「手动」；机械硬盘保持「自动」不做优化。本机硬盘：检测中…",
                Apply = () =>
                {
                    // The branch uses HardwareInfo.IsSsdOnly at the moment Apply runs, not the
                    // probe text shown in the description. SSD-only writes Start 3 (manual) and
                    // anything else writes 2 (automatic); restore always writes 2.
                    if (HardwareInfo.IsSsdOnly)
                    {
                        Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\SysMain", "Start", 3, RegistryValueKind.DWord);
                        Logger.Ok("本机为 " + HardwareInfo.DiskTypeText + "：SysMain 已设为【手动】");
                    }
                    else
                    {
                        Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\SysMain", "Start", 2, RegistryValueKind.DWord);
                        Logger.Warn("本机为 " + HardwareInfo.DiskTypeText + "：SysMain 保持【自动】不做优化（机械盘预读有益）");
                    }
                },
                Restore = () => Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\SysMain", "Start", 2, RegistryValueKind.DWord)
            });
            // Apply disables the service with Start 4, and restore writes 3, the manual value.
            all.Add(new Item
            {
                Group = "后台服务 & 开关机性能",
                Title = "38. 禁用 RemoteRegistry 远程注册表服务",
                Desc = "关闭远程注册表访问服务，减少被远程探测/篡改的风险（家用与普通办公机用不到）。",
                Apply = () => Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\RemoteRegistry", "Start", 4, RegistryValueKind.DWord),
                Restore = () => Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\RemoteRegistry", "Start", 3, RegistryValueKind.DWord)
            });
            all.Add(new Item
            {
                Group = "后台服务 & 开关机性能",
                Title = "39. Windows 错误报告服务 WER 改为手动",
                Desc = "崩溃信息不再自动回传微软，改为需要时才启动，减少后台资源占用。",
                Apply = () =>
                {
                    // WerSvc goes to 3 and restore writes 2. This is separate from the
                    // error-reporting Disabled value set by the earlier item.
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\WerSvc", "Start", 3, RegistryValueKind.DWord);
                    Logger.Ok("Windows 错误报告服务已设为手动，停止崩溃日志回传");
                },
                Restore = () => Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Services\WerSvc", "Start", 2, RegistryValueKind.DWord)
            });
            all.Add(new Item
            {
                Group = "后台服务 & 开关机性能",
                Title = "40. 关闭系统开机启动延迟（加快自启软件启动）",
                Desc = "取消 Windows 启动后默认的启动项延迟等待，开机自启软件更快就位。",
                Apply = () =>
                {
                    // StartupDelayInMSec 0 removes the delay; restore deletes the value so the
                    // built-in delay returns.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\Serialize", "StartupDelayInMSec", 0, RegistryValueKind.DWord);
                    Logger.Ok("开机启动延迟已关闭");
                },
                Restore = () => Reg.DeleteValue(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\Serialize", "StartupDelayInMSec")
            });
            all.Add(new Item
            {
                Group = "后台服务 & 开关机性能",
                Title = "41. 关机加速（缩短无响应程序/服务等待时间）",
                DefaultChecked = false,   // 体感项：关机等待 5 秒（无响应强杀）是微软默认保护，
                                          // 加这种激进优化容易被当作「关机坏」，默认不选
                Desc = "开启自动结束任务，关机等待从 5 秒缩短到 1~2 秒；可完整还原默认超时值。",
                Apply = () =>
                {
                    // The timeouts are strings in milliseconds, so "1000" is 1 s and "2000" is 2
                    // s. WaitToKillServiceTimeout is machine-wide; the other three values are per
                    // user.
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "AutoEndTasks", "1", RegistryValueKind.String);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "HungAppTimeout", "1000", RegistryValueKind.String);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "WaitToKillAppTimeout", "2000", RegistryValueKind.String);
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control", "WaitToKillServiceTimeout", "2000", RegistryValueKind.String);
                    Logger.Ok("关机加速已开启（无响应程序 1 秒 / 应用 2 秒 / 服务 2 秒）");
                },
                Restore = () =>
                {
                    // Restore deletes AutoEndTasks and writes the three timeouts back as "5000",
                    // that is 5 s, matching the log message.
                    Reg.DeleteValue(Registry.CurrentUser, @"Control Panel\Desktop", "AutoEndTasks");
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "HungAppTimeout", "5000", RegistryValueKind.String);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "WaitToKillAppTimeout", "5000", RegistryValueKind.String);
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control", "WaitToKillServiceTimeout", "5000", RegistryValueKind.String);
                    Logger.Ok("关机超时已还原系统默认（5 秒）");
                }
            });
            all.Add(new Item
            {
                Group = "后台服务 & 开关机性能",
                Title = "42. 缩短菜单弹出延迟（MenuShowDelay 设为 100ms）",
                Desc = "右键/开始菜单弹出更快；系统默认 400ms，本项设为 100ms（不设 0，避免误触）。",
                Apply = () =>
                {
                    // Stored as a string in milliseconds: 100 on apply and 400 on restore, as the
                    // description states.
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "MenuShowDelay", "100", RegistryValueKind.String);
                    Logger.Ok("菜单弹出延迟已缩短为 100ms");
                },
                Restore = () => Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "MenuShowDelay", "400", RegistryValueKind.String)
            });

            // ====== 鼠标与视觉特效 ======
            all.Add(new Item
            {
                Group = "鼠标与视觉特效",
                Title = "43-A 关闭窗口最小化/最大化动画（保留其余动画）",
                Desc = "只关窗口缩放动画，保留菜单淡入等效果，操作手感变化最小。与 43-B 互斥，二选一。",
                DefaultChecked = false,   // 高风险手感项：默认不选，需自行确认后勾选（43-A/43-B 互斥）
                Apply = () =>
                {
                    // Only MinAnimate is cleared. 43-B writes the same value plus VisualFXSetting,
                    // so 43-B includes what 43-A does.
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop\WindowMetrics", "MinAnimate", "0", RegistryValueKind.String);
                    Logger.Ok("窗口动画已关闭（其余动画保留）");
                },
                Restore = () => Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop\WindowMetrics", "MinAnimate", "1", RegistryValueKind.String)
            });
            all.Add(new Item
            {
                Group = "鼠标与视觉特效",
                Title = "43-B 关闭全部动画特效（最佳性能，老机首选）",
                DefaultChecked = false,   // 高风险手感项：视觉效果也会变，默认不选
                Desc = "视觉效果切换为「最佳性能」，关闭淡入淡出/窗口动画等全部特效，老机与远控提速明显。与 43-A 互斥，二选一。",
                Apply = () =>
                {
                    // Writes VisualFXSetting 2 and MinAnimate "0". Both 43-A and 43-B are
                    // unchecked by default, but the run-all button applies both.
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects", "VisualFXSetting", 2, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop\WindowMetrics", "MinAnimate", "0", RegistryValueKind.String);
                    Logger.Ok("已切换为「最佳性能」，全部动画特效关闭");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects", "VisualFXSetting", 0, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop\WindowMetrics", "MinAnimate", "1", RegistryValueKind.String);
                    Logger.Ok("视觉效果已还原为「让 Windows 选择」");
                }
            });
            // Per-user EnableTransparency: 0 on apply, 1 on restore.
            all.Add(new Item
            {
                Group = "鼠标与视觉特效",
                Title = "44. 关闭任务栏与窗口透明效果（降低 GPU 负载）",
                Desc = "关闭毛玻璃/亚克力透明效果，降低集显与老显卡的 GPU 占用。",
                Apply = () => Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "EnableTransparency", 0, RegistryValueKind.DWord),
                Restore = () => Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "EnableTransparency", 1, RegistryValueKind.DWord)
            });
            all.Add(new Item
            {
                Group = "鼠标与视觉特效",
                Title = "45. 关闭鼠标增强指针精度（关闭鼠标加速）",
                DefaultChecked = false,   // 体感/手感项：默认不选，部分用户觉得指针变慢不习惯
                Desc = "游戏/设计用户可获得线性手感；办公用户可能感觉指针变慢，请谨慎勾选。注销或重启后生效。",
                Apply = () =>
                {
                    // Three Mouse values are written as strings; restore writes 1, 6 and 10 back.
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Mouse", "MouseSpeed", "0", RegistryValueKind.String);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Mouse", "MouseThreshold1", "0", RegistryValueKind.String);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Mouse", "MouseThreshold2", "0", RegistryValueKind.String);
                    Logger.Ok("鼠标加速已关闭（注销/重启后生效）");
                },
                Restore = () =>
                {
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Mouse", "MouseSpeed", "1", RegistryValueKind.String);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Mouse", "MouseThreshold1", "6", RegistryValueKind.String);
                    Reg.Set(Registry.CurrentUser, @"Control Panel\Mouse", "MouseThreshold2", "10", RegistryValueKind.String);
                    Logger.Ok("鼠标加速已还原系统默认");
                }
            });
            // Uses SetCursorShadow, which flips one bit of a binary mask instead of replacing a
            // whole value.
            all.Add(new Item
            {
                Group = "鼠标与视觉特效",
                Title = "46. 关闭鼠标指针阴影",
                Desc = "取消指针下方阴影（注册表位设置）；如未立即生效，注销一次即可。",
                Apply = () => SetCursorShadow(false),
                Restore = () => SetCursorShadow(true)
            });

            // ====== Windows 更新管控 ======
            all.Add(new Item
            {
                Group = "Windows 更新管控",
                Title = "47. 关闭 Windows 更新空闲强制自动重启",
                Desc = "有用户登录时不再自动重启（不关闭系统更新本身，补丁仍正常下载安装）。",
                Apply = () =>
                {
                    // Policy value under WindowsUpdate\AU; restore deletes it.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "NoAutoRebootWithLoggedOnUsers", 1, RegistryValueKind.DWord);
                    Logger.Ok("已阻止系统趁空闲强制自动重启（更新下载不受影响）");
                },
                Restore = () => Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "NoAutoRebootWithLoggedOnUsers")
            });
            // Passes 35 days to PauseWindowsUpdate; restore removes all five pause values.
            all.Add(new Item
            {
                Group = "Windows 更新管控",
                Title = "48. 暂停 Windows 更新 35 天（不关闭更新服务）",
                Desc = "注册表方式暂停功能/质量更新最长 35 天，到期自动恢复；不永久关闭 Windows Update，保证后续仍能收到补丁。",
                Apply = () => PauseWindowsUpdate(35),
                Restore = () => ResumeWindowsUpdate()
            });

            // ====== 预装 UWP 应用清理 ======
            all.Add(new Item
            {
                Group = "预装 UWP 应用清理",
                DefaultChecked = false,   // 分项卸载应用默认不勾，需手动勾选后才卸载
                Title = "49-1 卸载预装应用：必应天气",
                Desc = "默认不勾选，手动勾选后才卸载；点「全部还原」可重新装回。",
                Apply = () => UninstallUwp("Microsoft.BingWeather", "必应天气"),
                Restore = () => ReinstallUwp("Microsoft.BingWeather", "必应天气")
            });
            // Each app item passes the package name that UninstallUwp and ReinstallUwp match as a
            // wildcard, plus a display name for the log.
            all.Add(new Item
            {
                Group = "预装 UWP 应用清理",
                DefaultChecked = false,   // 分项卸载应用默认不勾
                Title = "49-2 卸载预装应用：必应财经",
                Desc = "默认不勾选，手动勾选后才卸载；点「全部还原」可重新装回。",
                Apply = () => UninstallUwp("Microsoft.BingFinance", "必应财经"),
                Restore = () => ReinstallUwp("Microsoft.BingFinance", "必应财经")
            });
            all.Add(new Item
            {
                Group = "预装 UWP 应用清理",
                DefaultChecked = false,   // 分项卸载应用默认不勾
                Title = "49-3 卸载预装应用：Xbox 配套套件（Game Bar / 身份提供程序）",
                Desc = "默认不勾选；含 Xbox Game Overlay、Xbox Identity Provider 等配套组件，卸载后 Xbox 相关功能不可用。",
                Apply = () =>
                {
                    // Three packages are removed one after another. Each call runs its own
                    // PowerShell commands, so a missing package does not stop the next one.
                    UninstallUwp("Microsoft.XboxGamingOverlay", "Xbox Game Bar");
                    UninstallUwp("Microsoft.XboxIdentityProvider", "Xbox 身份提供程序");
                    UninstallUwp("Microsoft.GamingApp", "Xbox 应用");
                },
                Restore = () =>
                {
                    ReinstallUwp("Microsoft.XboxGamingOverlay", "Xbox Game Bar");
                    ReinstallUwp("Microsoft.XboxIdentityProvider", "Xbox 身份提供程序");
                    ReinstallUwp("Microsoft.GamingApp", "Xbox 应用");
                }
            });
            all.Add(new Item
            {
                Group = "预装 UWP 应用清理",
                DefaultChecked = false,   // 分项卸载应用默认不勾
                Title = "49-4 卸载预装应用：微软待办 To Do",
                Desc = "默认不勾选，手动勾选后才卸载；点「全部还原」可重新装回。",
                Apply = () => UninstallUwp("Microsoft.Todos", "微软待办"),
                Restore = () => ReinstallUwp("Microsoft.Todos", "微软待办")
            });
            all.Add(new Item
            {
                Group = "预装 UWP 应用清理",
                DefaultChecked = false,   // 分项卸载应用默认不勾
                Title = "49-5 卸载预装应用：提示（使用技巧）",
                Desc = "默认不勾选，手动勾选后才卸载；点「全部还原」可重新装回。",
                Apply = () => UninstallUwp("Microsoft.Getstarted", "提示"),
                Restore = () => ReinstallUwp("Microsoft.Getstarted", "提示")
            });
            all.Add(new Item
            {
                Group = "预装 UWP 应用清理",
                DefaultChecked = false,   // 分项卸载应用默认不勾
                Title = "49-6 卸载预装应用：电影和电视",
                Desc = "默认不勾选，手动勾选后才卸载；点「全部还原」可重新装回。",
                Apply = () => UninstallUwp("Microsoft.ZuneVideo", "电影和电视"),
                Restore = () => ReinstallUwp("Microsoft.ZuneVideo", "电影和电视")
            });
            all.Add(new Item
            {
                Group = "预装 UWP 应用清理",
                Title = "50. 关闭后台 UWP 应用整体后台权限",
                Desc = "整体禁止 UWP 应用在后台运行/偷偷联网，前台正常使用不受影响。",
                Apply = () =>
                {
                    // LetAppsRunInBackground 2 is written as a machine policy, and the per-user
                    // GlobalUserDisabled switch is set as well; restore deletes the policy and
                    // writes 0.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy", "LetAppsRunInBackground", 2, RegistryValueKind.DWord);
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications", "GlobalUserDisabled", 1, RegistryValueKind.DWord);
                    Logger.Ok("UWP 应用后台权限已关闭（停止后台偷跑联网）");
                },
                Restore = () =>
                {
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Windows\AppPrivacy", "LetAppsRunInBackground");
                    Reg.Set(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications", "GlobalUserDisabled", 0, RegistryValueKind.DWord);
                    Logger.Ok("UWP 后台权限已恢复系统默认");
                }
            });

            // ====== 磁盘与系统还原辅助 ======
            // 高风险：关系统还原会让你永久失去「回滚这台电脑到修改前」的能力（类比 Windows 系统还原的拯救能力被关闭）
            // 虚拟内存：故意【不自动改 pagefile】——贸然改虚拟内存大小极易引发蓝屏/悬挂/游戏掉帧。
            //          仅在执行时【跳转打开 系统属性 → 高级】，由用户自行点改；只提示不写注册表。
            all.Add(new Item
            {
                Group = "磁盘与系统还原辅助",
                DefaultChecked = false,   // 高风险项：默认不选
                Title = "51. 关闭系统还原（释放 C 盘空间）  ⚠ 风险项",
                Desc = "⚠ 关闭后无法再用系统还原回滚，同时释放还原点占用的磁盘空间。默认不勾选，需手动勾选；点「全部还原」可一键重新开启系统保护。",
                Apply = () =>
                {
                    // Apply turns protection off for C: through PowerShell and then sets
                    // DisableSR. Restore works in reverse, deleting DisableSR before turning
                    // protection back on.
                    Cmd.RunPowerShell("Disable-ComputerRestore -Drive 'C:\\' -ErrorAction SilentlyContinue");
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore", "DisableSR", 1, RegistryValueKind.DWord);
                    Logger.Warn("系统还原已关闭（已失去系统回滚能力），磁盘空间已释放；如需恢复请点「全部还原」");
                },
                Restore = () =>
                {
                    Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore", "DisableSR");
                    Cmd.RunPowerShell("Enable-ComputerRestore -Drive 'C:\\' -ErrorAction SilentlyContinue");
                    Logger.Ok("系统保护已重新开启");
                }
            });
            all.Add(new Item
            {
                Group = "磁盘与系统还原辅助",
                Title = "52. 虚拟内存（页面文件）设置入口 —— 仅跳转，不自动修改",
                Desc = "为避免蓝屏风险，本工具不自动修改页面文件大小；点执行会打开「系统属性 → 高级」，请手动进入 性能【设置】→ 高级 → 虚拟内存【更改】。",
                Apply = () =>
                {
                    // Opens System Properties at the Advanced tab named in the log and writes
                    // nothing. Restore is an empty delegate, so restore-all passes over it with
                    // only its log line.
                    Cmd.Run("rundll32.exe", "shell32.dll,Control_RunDLL sysdm.cpl,,3");
                    Logger.Info("已打开「系统属性 → 高级」。请手动点：性能【设置】→ 高级 → 虚拟内存【更改】自行调整（本工具不代改，防蓝屏）");
                },
                Restore = () => { }
            });

            // ====== 其它通知与后台 ======
            all.Add(new Item
            {
                Group = "其它通知与后台",
                Title = "54. 关闭电源后台节流 PowerThrottling",
                DefaultChecked = false,   // 体感/笔记本耗电相关：默认不选
                Desc = "台式机/游戏机优先关闭，提升后台负载下的响应；笔记本会增加耗电，请谨慎勾选。重启后完全生效。",
                Apply = () =>
                {
                    // Machine-wide PowerThrottlingOff 1; restore deletes the value.
                    Reg.Set(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Power\PowerThrottling", "PowerThrottlingOff", 1, RegistryValueKind.DWord);
                    Logger.Ok("电源后台节流已关闭（重启后完全生效）");
                },
                Restore = () => Reg.DeleteValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Power\PowerThrottling", "PowerThrottlingOff")
            });
            all.Add(new Item
            {
                Group = "其它通知与后台",
                Title = "55. 关闭资源管理器 DLL 驻留缓存（AlwaysUnloadDLL）",
                Desc = "资源管理器不再常驻闲置 DLL，释放内存占用（老机效果更明显）。",
                Apply = () =>
                {
                    // AlwaysUnloadDLL 1 under the machine Explorer key; restore deletes it.
                    Reg.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", "AlwaysUnloadDLL", 1, RegistryValueKind.DWord);
                    Logger.Ok("资源管理器 DLL 驻留缓存已关闭");
                },
                Restore = () => Reg.DeleteValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", "AlwaysUnloadDLL")
            });

            // Holds the previous group name, so a header is added only when the group changes.
            string lastGroup = null;
            foreach (Item it in all)
            {
                // Win11 专属项：本机不是 Win11 直接整项跳过
                if (it.Win11Only && !HardwareInfo.IsWin11) continue;
                // 笔记本专属项：台式机直接整项跳过（免得台式机勾到没用的电源项）
                if (it.LaptopOnly && !HardwareInfo.IsLaptop) continue;

                // Items without a Group fall under the basic-optimisation heading, so the unnamed
                // first block gets one shared header.
                string grp = string.IsNullOrEmpty(it.Group) ? "基础优化（原有）" : it.Group;
                if (grp != lastGroup)
                {
                    OptList.Children.Add(MakeGroupHeader(grp));
                    lastGroup = grp;
                }
                // FindResource throws if the TextMain resource cannot be found, which would stop
                // the page from building.
                CheckBox cb = new CheckBox
                {
                    Content = it.Title,
                    Foreground = (Brush)FindResource("TextMain"),
                    FontSize = 13.5,
                    Margin = new Thickness(0, 7, 0, 0),
                    IsChecked = it.DefaultChecked    // 首次构造即设定默认勾选状态
                };
                // The checkbox goes into the panel before its description, so the grey text sits
                // under it.
                OptList.Children.Add(cb);
                _rows.Add(new ItemRow { Box = cb, Item = it });

                // Items in the basic block have no Desc, so they get no description block and
                // their DescBlock stays null.
                if (!string.IsNullOrEmpty(it.Desc))
                {
                    TextBlock tb = new TextBlock
                    {
                        Text = it.Desc,
                        Foreground = new SolidColorBrush(Color.FromRgb(0x46, 0x58, 0x6E)),
                        FontSize = 12.0,
                        FontWeight = FontWeights.Normal,
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(22, 1, 0, 5)
                    };
                    it.DescBlock = tb;               // 动态更新用（异步磁盘检测）
                    OptList.Children.Add(tb);
                }
            }

            // Finds the SysMain item by its "37." title prefix after filtering. That item has no
            // OS or laptop flag, so it is always present, and the loop stops at the first match.
            foreach (ItemRow r in _rows)
                if (r.Item != null && r.Item.Title != null && r.Item.Title.StartsWith("37."))
                { _sysmainItem = r.Item; break; }
        }

        /// <summary>
        /// A header is a panel holding the group name in brackets with a 1-pixel rule below it; the
        /// 16-pixel top margin separates groups.
        /// </summary>
        private FrameworkElement MakeGroupHeader(string name)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(0, 16, 0, 2) };
            sp.Children.Add(new TextBlock
            {
                Text = "【" + name + "】",
                Foreground = new SolidColorBrush(Color.FromRgb(0x2E, 0x5C, 0x8F)),
                FontSize = 13,
                FontWeight = FontWeights.Bold
            });
            sp.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromRgb(0xC4, 0xD4, 0xE5)),
                Margin = new Thickness(0, 5, 0, 0)
            });
            return sp;
        }

        /// <summary>
        /// Logs the title first, then runs one delegate inside a try. An exception from one item is
        /// logged, and a batch carries on with the next row.
        /// </summary>
        private void RunItem(ItemRow row, bool restore)
        {
            Logger.Info("—— " + (restore ? "[还原] " : "[执行] ") + row.Item.Title + " ——");
            try { if (restore) row.Item.Restore(); else row.Item.Apply(); }
            catch (Exception ex) { Logger.Err("操作异常：" + ex.Message); }
        }

        /// <summary>
        /// Runs Apply for rows whose checkbox is exactly true; IsChecked is nullable, so an
        /// indeterminate box is skipped. n counts the rows started, not the rows that succeeded.
        /// </summary>
        private void BtnRunSelected_Click(object sender, RoutedEventArgs e)
        {
            if (!EnsureAdmin()) return;
            int n = 0;
            foreach (ItemRow r in _rows)
                if (r.Box.IsChecked == true) { RunItem(r, false); n++; }
            Logger.Info(n == 0 ? "未勾选任何项目（可在左侧勾选需要执行的优化项）"
                               : "新机优化选中项执行完毕，共 " + n.ToString() + " 项");
        }

        /// <summary>
        /// After the admin check and the risk dialog, applies every row in _rows, including items
        /// that are unchecked by default. The final count is _rows.Count whether or not each item
        /// succeeded.
        /// </summary>
        private void BtnRunAll_Click(object sender, RoutedEventArgs e)
        {
            if (!EnsureAdmin()) return;
            // 风险确认：一键全部会批量动系统关键设置，先问清楚并说明可一键还原
            if (!ConfirmRunAllRisk())
            {
                Logger.Warn("已取消「一键全部优化」（风险确认中点了取消）");
                return;
            }
            foreach (ItemRow r in _rows) RunItem(r, false);
            Logger.Ok("新机优化一键全部执行完毕，共 " + _rows.Count.ToString() + " 项");
        }

        /// <summary>等同于点「一键全部优化」按钮（会弹风险确认框）。</summary>
        public void RunAllNow()
        {
            // Passes null sender and args, which the handler never reads, so callers outside the
            // page get the same admin check and confirmation.
            BtnRunAll_Click(null, null);
        }

        /// <summary>
        /// Stores the page whose update methods the two update buttons forward to.
        /// </summary>
        public void AttachMaintenance(MaintenancePage m) { _maint = m; }

        private void BtnPauseUpdate2080_Click(object sender, RoutedEventArgs e)
        {
            if (_maint == null) { Logger.Err("更新控件未就绪，请重进本页再试"); return; }
            Logger.Info("（新机优化页）禁更新到 2080");
            // The pause itself is done by MaintenancePage.DoPauseUpdate, not by this page's
            // PauseWindowsUpdate.
            _maint.DoPauseUpdate();
        }

        private void BtnResumeUpdateDefault_Click(object sender, RoutedEventArgs e)
        {
            if (_maint == null) { Logger.Err("更新控件未就绪，请重进本页再试"); return; }
            Logger.Info("（新机优化页）恢复更新默认");
            _maint.DoResumeUpdate();
        }

        /// <summary>
        /// Runs Restore on every visible row after confirmation, including items that were never
        /// applied, because each restore writes or deletes values without checking the current
        /// state.
        /// </summary>
        private void BtnRestoreAll_Click(object sender, RoutedEventArgs e)
        {
            if (!EnsureAdmin()) return;
            MessageBoxResult r = MessageBox.Show(
                "将把所有优化项还原为微软出厂默认（含重新开启系统保护、恢复关机超时与鼠标手感等）。\n\n是否继续？",
                "还原确认", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            // Any result other than OK stops before any restore runs.
            if (r != MessageBoxResult.OK) return;
            foreach (ItemRow row in _rows) RunItem(row, true);
            Logger.Ok("新机优化全部项目已还原为系统默认");
        }

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role. Any
        /// exception during the check counts as not admin, so the user sees the warning and the
        /// caller stops.
        /// </summary>
        private bool EnsureAdmin()
        {
            try
            {
                System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal p = new System.Security.Principal.WindowsPrincipal(id);
                if (p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator)) return true;
            }
            catch { }
            MessageBox.Show("本操作需要管理员权限。\n\n请关闭本程序，右键选择「以管理员身份运行」后重试。",
                            "权限不足（需管理员）", MessageBoxButton.OK, MessageBoxImage.Warning);
            Logger.Err("权限不足：未以管理员身份运行，已取消执行");
            return false;
        }

        /// <summary>
        /// 点「一键全部优化」时的防呆风险确认。
        /// 列出批量操作里需要注意的几项，提示都支持「一键全部还原」可恢复，
        /// 用户点「取消」可以先勾选想要的项再单跑。
        /// </summary>
        private bool ConfirmRunAllRisk()
        {
            // Fixed text. The risk list is not built from the items, so a new risky item needs its
            // own line added here.
            string msg =
                "即将执行「一键全部优化」，会批量修改系统设置（全部支持一键还原）。\n\n" +
                "请特别注意以下风险项：\n" +
                "· 关闭 S0 新式待机：部分笔记本硬件本身不支持 S3，可能导致睡眠异常（唤不醒 / 异常耗电）\n" +
                "· 卸载预装 UWP 应用：Xbox、影音等部分系统功能可能缺失\n" +
                "· 关闭系统还原：将失去系统回滚能力，之后无法用还原点恢复\n" +
                "· 关机超时 / 动画 / 鼠标加速：会改变原有系统操作手感\n" +
                "· 电源相关优化（PowerThrottling 等）：笔记本请先确认硬件兼容性\n\n" +
                "全部操作风险由使用者自行承担。是否继续执行？";

            // Returns true only for OK; closing the dialog counts as cancel.
            return MessageBox.Show(msg, "⚠ 风险确认 · 一键全部优化",
                                   MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
        }

        /// <summary>
        /// Builds a header followed by one line per Logger entry and writes the result to the
        /// desktop. The file name is stamped to the second, so a second save within the same second
        /// overwrites the first file.
        /// </summary>
        private void BtnSaveLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string fileName = "新机快速优化日志_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                string path = Path.Combine(desktop, fileName);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("==============================================================");
                sb.AppendLine(" 新机快速设置工具 · 新机快速优化 执行日志");
                sb.AppendLine(" 导出时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendLine(" 运行环境：" + HardwareInfo.SummaryText);
                sb.AppendLine(" 作者：青石工作室");
                sb.AppendLine("==============================================================");
                sb.AppendLine();
                // Entries are written in the order Logger holds them, each as the bracketed time
                // followed by the message.
                foreach (Logger.Entry en in Logger.Entries)
                    sb.AppendLine("[" + en.Time + "] " + en.Message);

                // UTF8Encoding(true) writes a byte order mark, so editors detect the Chinese text
                // as UTF-8.
                File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
                Logger.Ok("日志已保存到桌面：" + path);
                MessageBox.Show("日志已保存到桌面：\n\n" + path, "保存成功",
                                MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Logger.Err("保存日志失败：" + ex.Message);
                MessageBox.Show("保存日志失败：" + ex.Message, "错误",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ====== 系统级修复（手动按需，高权限，耗时）======
        private void BtnSfc_Click(object sender, RoutedEventArgs e)
        {
            // Runs sfc /scannow on a thread-pool thread with a one-hour timeout (3600000 ms), so
            // the window stays responsive; completion and errors are reported only through Logger.
            if (!EnsureAdmin()) return;
            MessageBoxResult yn = MessageBox.Show(
                "SFC 系统文件修复将扫描并修复受损的系统文件，耗时约 10~30 分钟（期间可最小化本窗口，不要关机）。\n\n是否开始？",
                "SFC 系统文件修复", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (yn != MessageBoxResult.OK) return;
            Logger.Info("—— 开始执行 SFC 系统文件修复（sfc /scannow），耗时较长请耐心等待 ——");
            Task.Run(delegate
            {
                try
                {
                    Cmd.Run("sfc.exe", "/scannow", 3600000);
                    Logger.Ok("SFC 执行完毕，修复结果见上方输出（提示\u300c未找到完整性冲突\u300d即为正常）");
                }
                catch (Exception ex) { Logger.Err("SFC 执行失败：" + ex.Message); }
            });
        }

        private void BtnDism_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as SFC, with the DISM RestoreHealth arguments and the same one-hour
            // timeout.
            if (!EnsureAdmin()) return;
            MessageBoxResult yn = MessageBox.Show(
                "DISM 映像修复会从 Windows 更新源在线修复系统组件，耗时约 10~30 分钟（需联网）。\n\n是否开始？",
                "DISM 系统映像修复", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (yn != MessageBoxResult.OK) return;
            Logger.Info("—— 开始执行 DISM 系统映像修复（/Online /Cleanup-Image /RestoreHealth）——");
            Task.Run(delegate
            {
                try
                {
                    Cmd.Run("dism.exe", "/Online /Cleanup-Image /RestoreHealth", 3600000);
                    Logger.Ok("DISM 执行完毕，修复结果见上方日志");
                }
                catch (Exception ex) { Logger.Err("DISM 执行失败：" + ex.Message); }
            });
        }

        /// <summary>
        /// Reads UserPreferencesMask, changes only bit 0x10 of its second byte and writes the array
        /// back; a missing value or one shorter than two bytes is skipped with a warning. A second
        /// byte of 0x3E becomes 0x2E when hiding, because 0xEF clears only that bit, and stays 0x3E
        /// when showing, because the bit is already set.
        /// </summary>
        private void SetCursorShadow(bool show)
        {
            try
            {
                object v = Reg.Get(Registry.CurrentUser, @"Control Panel\Desktop", "UserPreferencesMask");
                byte[] b = v as byte[];
                if (b == null || b.Length < 2)
                {
                    Logger.Warn("未读取到 UserPreferencesMask，已跳过鼠标阴影设置");
                    return;
                }
                if (show) b[1] = (byte)(b[1] | 0x10);
                else      b[1] = (byte)(b[1] & 0xEF);   // 清除指针阴影位（0x10）
                Reg.Set(Registry.CurrentUser, @"Control Panel\Desktop", "UserPreferencesMask", b, RegistryValueKind.Binary);
                Logger.Ok(show ? "鼠标指针阴影已开启" : "鼠标指针阴影已关闭（未立即生效可注销一次）");
            }
            catch (Exception ex) { Logger.Err("鼠标阴影设置失败：" + ex.Message); }
        }

        /// <summary>
        /// Writes five time stamps: the expiry and both end times are now plus days, and both start
        /// times are now. With days = 35 the end is 35 days after the current moment, and the log
        /// shows that end as a local date.
        /// </summary>
        private void PauseWindowsUpdate(int days)
        {
            try
            {
                DateTime now = DateTime.Now;
                // Each time is converted to UTC before formatting, and the T and Z in the format
                // are written as literal characters around it.
                string begin = now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                string end = now.AddDays(days).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                string s = @"SOFTWARE\Microsoft\WindowsUpdate\UX\Settings";
                Reg.Set(Registry.LocalMachine, s, "PauseUpdatesExpiryTime", end, RegistryValueKind.String);
                Reg.Set(Registry.LocalMachine, s, "PauseFeatureUpdatesStartTime", begin, RegistryValueKind.String);
                Reg.Set(Registry.LocalMachine, s, "PauseFeatureUpdatesEndTime", end, RegistryValueKind.String);
                Reg.Set(Registry.LocalMachine, s, "PauseQualityUpdatesStartTime", begin, RegistryValueKind.String);
                Reg.Set(Registry.LocalMachine, s, "PauseQualityUpdatesEndTime", end, RegistryValueKind.String);
                Logger.Ok("Windows 更新已暂停 " + days.ToString() + " 天（至 " + now.AddDays(days).ToString("yyyy-MM-dd") + " 自动恢复）；更新服务保持开启，不会漏补丁");
            }
            catch (Exception ex) { Logger.Err("暂停更新失败：" + ex.Message); }
        }

        /// <summary>
        /// Deletes the same five values that PauseWindowsUpdate writes. All five share one try, so
        /// an exception on one skips those after it.
        /// </summary>
        private void ResumeWindowsUpdate()
        {
            try
            {
                string s = @"SOFTWARE\Microsoft\WindowsUpdate\UX\Settings";
                Reg.DeleteValue(Registry.LocalMachine, s, "PauseUpdatesExpiryTime");
                Reg.DeleteValue(Registry.LocalMachine, s, "PauseFeatureUpdatesStartTime");
                Reg.DeleteValue(Registry.LocalMachine, s, "PauseFeatureUpdatesEndTime");
                Reg.DeleteValue(Registry.LocalMachine, s, "PauseQualityUpdatesStartTime");
                Reg.DeleteValue(Registry.LocalMachine, s, "PauseQualityUpdatesEndTime");
                Logger.Ok("Windows 更新暂停已取消，已恢复正常更新");
            }
            catch (Exception ex) { Logger.Err("恢复更新失败：" + ex.Message); }
        }

        /// <summary>
        /// 卸载指定 UWP 预装应用（当前用户 + 所有用户）。
        /// 带 -ErrorAction SilentlyContinue：应用未预装/已被卸载时不报错。
        /// </summary>
        private void UninstallUwp(string pkgName, string cnName)
        {
            Logger.Info("—— 卸载预装应用：" + cnName + "（" + pkgName + "）——");
            // The package name is matched with wildcards on both sides, so any package whose name
            // contains pkgName is removed. The first command covers the current user, and the
            // second repeats the removal with -AllUsers.
            Cmd.RunPowerShell("Get-AppxPackage *" + pkgName + "* | Remove-AppxPackage -ErrorAction SilentlyContinue");
            Cmd.RunPowerShell("Get-AppxPackage -AllUsers *" + pkgName + "* | Remove-AppxPackage -AllUsers -ErrorAction SilentlyContinue");
            Logger.Ok("已尝试卸载：" + cnName + "（可用「全部还原」重新装回）");
        }

        /// <summary>
        /// 还原「已卸载/已清理」的预装应用。
        /// 先 Add-AppxPackage -Register 注册（应用包本身可能还在 WindowsApps，只是被摘除了有效注册）；
        /// 再用 winget 兜底（耗时较长）：程序可能确实被清掉，需从 Microsoft Store 重新安装。
        /// </summary>
        private void ReinstallUwp(string pkgName, string cnName)
        {
            Logger.Info("—— 恢复安装预装应用：" + cnName + "（" + pkgName + "）——");
            // Re-registers every copy found for all users from its AppxManifest.xml. If no copy is
            // left, this pipeline does nothing, and the winget step is what can bring the app
            // back.
            Cmd.RunPowerShell("Get-AppxPackage -AllUsers *" + pkgName + "* | ForEach-Object { Add-AppxPackage -DisableDevelopmentMode -Register ($_.InstallLocation + '\\AppxManifest.xml') -ErrorAction SilentlyContinue }");
            // winget searches the store source by name, with agreements accepted and interaction
            // off. It runs after the re-registration whether or not that step worked.
            Cmd.Run("winget", "install --name \"" + pkgName + "\" --source msstore --accept-package-agreements --accept-source-agreements --disable-interactivity");
            Logger.Ok("已尝试恢复安装：" + cnName + "（若未成功，请到 Microsoft Store 搜索该应用手动安装）");
        }
    }
}

/*
 * Gathers a new machine's inspection data on one page: a WMI hardware summary, a disk health scan,
 * battery figures and network checks. Each result is cached in its own text field (_hwText,
 * _diskText, _batteryText, _netText), and BtnExportReport_Click joins these into a desktop report.
 * The disk scan lists drives from Win32_DiskDrive and merges smartctl JSON matched by serial or
 * model. Drives left unmatched are filled from PhysicalDisk and the storage driver's
 * failure-prediction data, then media type is inferred and rows plus a verdict are rendered. Slow
 * work runs in Task.Run, controls are written after the await, and the _busy flag turns away a
 * second button task while one runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ncst.Core;
using Ncst.Views;

namespace Ncst.Pages
{
    public partial class InspectPage : Page
    {
        /// <summary>
        /// One display row for DiskList and the text report. Status carries the values this file
        /// sets ("Info", "Ok", "Warn", "Err"). A row with empty Text is the blank separator
        /// RenderDisks adds after each drive, and ScanDisks leaves it out of the report.
        /// </summary>
        public class DiskLine { public string Text { get; set; } = ""; public string Status { get; set; } = ""; }
        /// <summary>
        /// Working record for one drive, filled in stages: WmiEnumDisks sets identity and size,
        /// MergeSmart or FillFromSystemApi adds SMART values, FinalizeMedia fills IsSsd only when
        /// still null, then RenderDisks and JudgeDisk read it. A null nullable field means "not
        /// read", and its text is left out of the output instead of showing zero.
        /// </summary>
        private sealed class DiskHealth {
            public int Index;
            public string Model = "", Serial = "", Pnp = "", RawIface = "";
            public long SizeBytes;
            /// <summary>
            /// Holds labels from BusTypeText or, after a merge, smartctl's upper-cased protocol.
            /// The media checks compare exact strings, so both "NVMe" and "NVME" can appear here.
            /// </summary>
            public string Bus = "";               // SATA/NVMe/USB
            public bool? IsSsd;                   // 介质类型
            public string MediaWhy = "";
            /// <summary>
            /// Set by smartctl parsing and merging, or by the system-interface path when it finds a
            /// failure prediction or parses any attribute. While it stays false, RenderDisks omits
            /// the life row and JudgeDisk reports the drive as not assessable if no warning
            /// applies.
            /// </summary>
            public bool SmartOk;                  // 是否读到了 SMART 数据
            public bool? Passed;                  // SMART 自评
            public int? TempC;
            public long? Hours;
            public long? PowerCycles;
            public long? StartStops;              // 启停/通电周期
            public int? RotationRate;             // 0=SSD
            /// <summary>
            /// Error counters from attributes 5, 197, 198 and 199; NVMe media_errors also goes into
            /// Uncorrect. A positive Realloc, Pending or Uncorrect raises a warning, while a
            /// positive Crc only adds a cabling note.
            /// </summary>
            public long? Realloc, Pending, Uncorrect, Crc, OnlineUncorrect;
            /// <summary>
            /// LifeLeftPct at or below 20 and SparePct below 10 raise warnings in JudgeDisk and
            /// LifeStatus. UsedPct is shown only when LifeLeftPct is null.
            /// </summary>
            public int? LifeLeftPct;              // 剩余寿命 %
            public int? UsedPct;                  // 已用寿命 %
            public int? SparePct;                 // 备用空间 %
            /// <summary>
            /// All three are decimal gigabytes (10^9 bytes) after conversion by SectorsToGb or the
            /// NVMe data-unit formula, except NandWritesGb, which is the raw attribute value taken
            /// as is.
            /// </summary>
            public long? HostWritesGb, HostReadsGb, NandWritesGb;
            public int AttrCount;
            /// <summary>
            /// Preformatted smartctl attribute rows, printed only when the full table is requested.
            /// The system-interface path never fills this list, so only smartctl drives get a full
            /// table, although AttrCount can still be set on that path.
            /// </summary>
            public List<string> AttrLines = new List<string>();
            public List<string> Notes = new List<string>();
            /// <summary>
            /// "—" means no SMART source yet. FillFromSystemApi compares against exactly this text
            /// before labelling the drive, so the initial value and that check must stay in step.
            /// </summary>
            public string Source = "—";           // smartctl / 系统接口
            /// <summary>
            /// HealthStatus text from PhysicalDisk; JudgeDisk treats any value containing
            /// "Unhealthy", in any case, as an error.
            /// </summary>
            public string HealthWord = "";        // 系统接口的 HealthStatus
        }
        /// <summary>
        /// Carries one scan from the worker thread back to the UI. Engine starts with the
        /// system-interface label, and ScanDisks switches it to the smartctl label, resetting it
        /// when no drive matches or smartctl throws. AnyErr and AnyWarn are set by RenderDisks
        /// while judging each drive.
        /// </summary>
        private sealed class DiskScanResult {
            public int Count;
            public bool AnyErr;
            public bool AnyWarn;
            public List<DiskLine> Lines = new List<DiskLine>();
            public string Report = "";
            public string Engine = "系统接口（WMI）";
        }

        /// <summary>
        /// Path of the latest battery HTML report; it is set before powercfg runs, and
        /// BtnOpenReport_Click opens it only if the file exists.
        /// </summary>
        private string _reportPath = "";
        private string _hwText = "（尚未读取）";
        /// <summary>
        /// The "（尚未" prefix of these initial texts is how BtnExportReport_Click tells that the disk
        /// scan or battery read has not run yet, so any new placeholder must keep that prefix.
        /// </summary>
        private string _diskText = "（尚未检测）";
        private string _batteryText = "（尚未检测）";
        private string _netText = "（尚未检测）";
        /// <summary>
        /// Guards the long-running button handlers: each checks it, sets it, and clears it in
        /// finally. It is touched only on the UI thread. RunDiskTestAuto and
        /// BtnSmartctlFullReport_Click neither check nor set it.
        /// </summary>
        private bool _busy;

        public InspectPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the hardware summary on a worker thread and shows it. After the await it stores
        /// the text, updates txtHardware and calls ReadBattery, so every hardware read also
        /// refreshes the battery panel. _busy is cleared in finally even if the worker throws.
        /// </summary>
        private async void BtnReadHardware_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) { Logger.Warn("有任务正在执行，请等待完成"); return; }
            _busy = true;
            try
            {
                string hw = await Task.Run(() =>
                {
                    Logger.Info("—— 读取硬件基础信息（WMI，逐项容错）——");
                    var sb = new StringBuilder();

                    // 单项失败不影响其余
                    Action<string, Action> safe = (label, act) =>
                    {
                        // Runs one section and turns an exception into a labelled failure line, so
                        // one failing WMI class does not stop the rest. Lines the section appended
                        // before the throw stay in the text, ahead of the failure line.
                        try { act(); }
                        catch (Exception ex) { sb.AppendLine(label + "　：读取失败（" + ex.Message + "）"); }
                    };

                    safe("机型", () => {
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem").Get())
                        {
                            sb.AppendLine("机型　　：" + m["Manufacturer"]?.ToString() + " " + m["Product"]?.ToString());
                        }
                    });

                    safe("CPU", () => {
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Processor").Get())
                        {
                            // MaxClockSpeed is in MHz and divided by 1000 for display, so 3600
                            // becomes "3.60 GHz". A missing value converts to 0 and shows "0.00
                            // GHz".
                            var mhz = Convert.ToDouble(m["MaxClockSpeed"]);
                            sb.AppendLine("CPU　　：" + m["Name"]?.ToString());
                            sb.AppendLine("　　　　：" + m["NumberOfCores"]?.ToString() + " 核 " +
                                m["NumberOfLogicalProcessors"]?.ToString() + " 线程，基础/最大频率 " +
                                (mhz / 1000.0).ToString("0.00") + " GHz");
                        }
                    });

                    safe("主板", () => {
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard").Get())
                        {
                            sb.AppendLine("主板　　：" + m["Manufacturer"]?.ToString() + " " + m["Product"]?.ToString());
                        }
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_BIOS").Get())
                        {
                            sb.AppendLine("BIOS　　：" + m["SMBIOSBIOSVersion"]?.ToString() + "（" + Convert.ToString(m["Manufacturer"]) + "）");
                        }
                    });

                    safe("内存", () => {
                        long totalBytes = 0;
                        int memcnt = 0, slotcnt = 0;
                        // The slot count is the sum of MemoryDevices over all memory arrays; when
                        // it stays 0, the total line shows "?" in place of the slot count.
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemoryArray").Get())
                        {
                            slotcnt += Convert.ToInt32(m["MemoryDevices"]);
                        }
                        sb.AppendLine("内存明细：");
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory").Get())
                        {
                            // Capacity is in bytes and shown in whole GB by integer division, so
                            // 8589934592 shows as 8 GB while a module under 1 GB shows 0 GB. The
                            // exact bytes still go into totalBytes, which is truncated the same
                            // way only at the end.
                            long cap = Convert.ToInt64(m["Capacity"]);
                            totalBytes += cap;
                            memcnt++;
                            sb.AppendLine("　　　　：" + m["DeviceLocator"]?.ToString() + "  " +
                                (cap / 1024L / 1024L / 1024L) + " GB  " +
                                Convert.ToString(m["Manufacturer"]).Trim() + "  " +
                                Convert.ToString(m["PartNumber"]).Trim() + "  " +
                                Convert.ToString(m["ConfiguredClockSpeed"]) + " MHz");
                        }
                        sb.AppendLine("内存总计：" + (totalBytes / 1024L / 1024L / 1024L) + " GB（已插 " + memcnt +
                            " / 共 " + (slotcnt > 0 ? slotcnt.ToString() : "?") + " 槽）");
                    });

                    safe("显卡", () => {
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_VideoController").Get())
                        {
                            var gname = Convert.ToString(m["Name"]).Trim();
                            // The registry size is tried first, then AdapterRAM (see
                            // GetGpuVramBytes). The size is shown in MB by integer division, and 0
                            // from both sources gives the "check official specs" text instead.
                            var vram = GetGpuVramBytes(gname, m);
                            string vramText = vram > 0 ? ("显存 " + (vram / 1024L / 1024L) + " MB") : "显存需以官方参数为准";
                            sb.AppendLine("显卡　　：" + gname + "（" + vramText + "）");
                        }
                    });

                    // 显示器（WmiMonitorID，容错读取；字节转字符串）
                    try {
                        // Monitor names come from root\wmi and sit outside the safe wrapper, so
                        // any exception ends this section silently with no failure line. Entries
                        // whose decoded name is blank are skipped, and the serial is added only
                        // when it is not blank.
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("root\\wmi", "SELECT * FROM WmiMonitorID").Get())
                        {
                            byte[] nameB = (byte[])m["UserFriendlyName"];
                            byte[] serialB = (byte[])m["SerialNumberID"];
                            string nm = BytesToStr(nameB);
                            string sn = BytesToStr(serialB);
                            if (!string.IsNullOrWhiteSpace(nm))
                                sb.AppendLine("显示器　：" + nm + (string.IsNullOrWhiteSpace(sn) ? "" : "（序列号 " + sn + "）"));
                        }
                    } catch { }

                    safe("声卡", () => {
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice").Get())
                        {
                            sb.AppendLine("声卡　　：" + m["Name"]?.ToString());
                        }
                    });

                    safe("系统", () => {
                        foreach (System.Management.ManagementObject m in
                            new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get())
                        {
                            sb.AppendLine("系统　　：" + m["Caption"]?.ToString() + " " + m["OSArchitecture"]?.ToString() +
                                "（内部版本 " + m["BuildNumber"]?.ToString() + "）");
                        }
                    });

                    return sb.ToString();
                });
                // The code is back on the UI thread after the await, so the cached text and the
                // text box can be set directly.
                _hwText = hw;
                txtHardware.Text = _hwText;
                Logger.Ok("硬件基础信息读取完成");
                // ReadBattery runs synchronously here on the UI thread because it switches the
                // battery panels' visibility and writes txtBattery.
                ReadBattery();
            }
            finally { _busy = false; }
        }

        /// <summary>
        /// Runs ScanDisks on a worker thread and shows the result. The button is disabled and _busy
        /// is set, and both are restored in finally. An exception from the scan is logged in the
        /// catch rather than leaving the async void handler.
        /// </summary>
        private async void BtnDisk_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) { Logger.Warn("有任务正在执行，请等待完成"); return; }
            _busy = true;
            if (btnDisk != null) btnDisk.IsEnabled = false;

            try
            {
                // The checkbox is read here on the UI thread, before Task.Run, because the worker
                // cannot touch WPF controls.
                bool showFull = chkFullSmart != null && chkFullSmart.IsChecked == true;
                Logger.Info("—— 开始硬盘健康检测（优先 smartctl 精确引擎，缺失时回落系统接口）——");
                var res = await Task.Run(() => ScanDisks(showFull));
                // The list is detached before the new Lines are bound, and _diskText receives the
                // matching report for export.
                DiskList.ItemsSource = null;
                DiskList.ItemsSource = res.Lines;
                _diskText = res.Report;
                // The log level follows the flags: any Err drive wins over Warn drives, and only a
                // scan with neither logs Ok. Rows marked Warn by notes or counters do not count
                // here unless JudgeDisk also returned Warn for that drive.
                if (res.AnyErr) Logger.Err("检测完成：存在危险级硬盘，共 " + res.Count + " 块（引擎：" + res.Engine + "）");
                else if (res.AnyWarn) Logger.Warn("检测完成：有硬盘存在警告指标，共 " + res.Count + " 块（引擎：" + res.Engine + "）");
                else Logger.Ok("检测完成：全部硬盘健康，共 " + res.Count + " 块（引擎：" + res.Engine + "）");
            }
            catch (Exception ex) { Logger.Err("硬盘健康检测失败：" + ex.Message); }
            finally
            {
                _busy = false;
                if (btnDisk != null) btnDisk.IsEnabled = true;
            }
        }

        // 自动硬盘检测：在后台执行检测、写报告到程序目录、检测完自动关闭本工具
        public void RunDiskTestAuto()
        {
            // Fire-and-forget variant for unattended runs. It always renders the full attribute
            // table and writes the report with a UTF-8 BOM into the program directory. It queues
            // Application.Current.Shutdown(0) in finally, so the program closes whether the scan
            // worked or not. It does not check or set _busy.
            Logger.Info("[DISKTEST] 自动硬盘检测开始");
            Task.Run(() =>
            {
                try
                {
                    var res = ScanDisks(true);
                    // UI updates go through the Dispatcher because this code runs on a pool
                    // thread. This BeginInvoke is queued before the shutdown call in finally at
                    // the same priority, so the list is bound before shutdown runs.
                    Dispatcher.BeginInvoke(new Action(() => {
                        DiskList.ItemsSource = null;
                        DiskList.ItemsSource = res.Lines;
                        _diskText = res.Report;
                    }));
                    string report = Path.Combine(AppContext.BaseDirectory, "硬盘检测自检报告.txt");
                    File.WriteAllText(report, res.Report, new UTF8Encoding(true));
                    Logger.Ok("[DISKTEST] 检测完成，报告已写入：" + report);
                }
                catch (Exception ex) { Logger.Err("[DISKTEST] 自动硬盘检测失败：" + ex.Message); }
                finally
                {
                    Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown(0)));
                }
            });
        }

        // ============================================================
        //  硬盘健康检测（引擎优先级：smartctl 精确 → 存储/系统接口回落）
        // ============================================================
        private DiskScanResult ScanDisks(bool showFull)
        {
            // Runs the disk pipeline on the calling thread, which is a worker in both callers:
            // enumerate, smartctl, fallback for unmatched drives, media inference, render. Count
            // is the number of drives kept by WmiEnumDisks, so zero-size devices are not counted.
            // When none are left, the method returns one Err row without calling smartctl.
            var res = new DiskScanResult();

            // 1) WMI 枚举物理磁盘（任何情况下都先把盘列出来）
            var disks = WmiEnumDisks();
            res.Count = disks.Count;
            if (disks.Count == 0)
            {
                res.Lines.Add(new DiskLine { Text = "未枚举到任何物理磁盘。", Status = "Err" });
                res.Report = "未枚举到任何物理磁盘。";
                return res;
            }

            // 2) smartctl 精确引擎（随程序自携，TOOLS\smartctl.exe）
            string smartctl = ToolLauncher.Resolve("smartctl.exe");
            // Resolve returns null when smartctl.exe is not found, which sends every drive to the
            // system-interface fallback below.
            if (smartctl != null)
            {
                try
                {
                    // The engine label is set before reading and put back to the system label on
                    // zero matches or an exception. Drives merged before an exception keep their
                    // smartctl data and SmartOk, so the fallback below skips them.
                    res.Engine = "smartctl 精确引擎";
                    var smart = ReadBySmartctl(smartctl);
                    int matched = 0;
                    foreach (var d in disks)
                    {
                        // Each WMI drive looks up its own smartctl record. smartctl devices that
                        // match no WMI drive are left out of the output, since only the enumerated
                        // drives are rendered.
                        var m = MatchSmartDevice(smart, d);
                        if (m != null) { MergeSmart(d, m); matched++; }
                    }
                    Logger.Info("smartctl 共读取 " + smart.Count + " 个设备，成功匹配 " + matched + " / " + disks.Count + " 块硬盘");
                    if (matched == 0)
                    {
                        res.Engine = "系统接口（WMI）";
                        Logger.Warn("smartctl 未匹配到任何硬盘，回落系统接口");
                    }
                }
                catch (Exception ex) {
                    res.Engine = "系统接口（WMI）";
                    Logger.Warn("smartctl 调用异常，回落系统接口：" + ex.Message);
                }
            }
            else
            {
                Logger.Warn("未找到 smartctl.exe（应放在程序目录 TOOLS\\ 下），本次使用系统接口读取 SMART，精度有限");
            }

            // 3) 未被 smartctl 匹配到的盘：回落系统接口（MSStorageDriver+PhysicalDisk）
            var leftover = disks.Where(d => !d.SmartOk).ToList();
            // Drives still without SmartOk go to the fallback. When smartctl is missing or matched
            // nothing this is every drive; when all drives matched, the PowerShell and WMI queries
            // below are skipped entirely.
            if (leftover.Count > 0)
            {
                // Both failure-prediction maps are keyed by InstanceName, ignoring case, and later
                // matched to drives by normalized model text. Each query has its own try, so a
                // missing class only leaves its map empty, and a repeated InstanceName keeps the
                // last value.
                var physMap = CollectPhysicalDisks();
                var failMap = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                var dataMap = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    using (var sFail = new System.Management.ManagementObjectSearcher("root\\WMI",
                        "SELECT * FROM MSStorageDriver_FailurePredictStatus"))
                        foreach (System.Management.ManagementObject o in sFail.Get())
                            failMap[Convert.ToString(o["InstanceName"])] = Convert.ToBoolean(o["PredictFailure"]);
                } catch { }
                try
                {
                    using (var sData = new System.Management.ManagementObjectSearcher("root\\WMI",
                        "SELECT * FROM MSStorageDriver_FailurePredictData"))
                        foreach (System.Management.ManagementObject o in sData.Get())
                            dataMap[Convert.ToString(o["InstanceName"])] = (byte[])o["VendorSpecific"];
                } catch { }

                foreach (var d in leftover)
                    FillFromSystemApi(d, physMap, dataMap, failMap);
            }

            // 4) 介质类型兜底
            foreach (var d in disks) FinalizeMedia(d);

            // 5) 渲染
            res.Lines = RenderDisks(disks, showFull, res);
            // RenderDisks has already set AnyErr and AnyWarn on res. The report keeps every
            // non-empty row, so the blank separators are dropped, and it ends with the engine
            // label and the local time.
            var rb = new StringBuilder();
            foreach (var l in res.Lines) if (!string.IsNullOrEmpty(l.Text)) rb.AppendLine(l.Text);
            rb.AppendLine("数据来源：" + res.Engine + "　检测时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            res.Report = rb.ToString();
            return res;
        }

        // ============================================================
        //  物理磁盘枚举（WMI Win32_DiskDrive）
        // ============================================================
        private static List<DiskHealth> WmiEnumDisks()
        {
            // Turns Win32_DiskDrive entries into DiskHealth records with trimmed identity strings
            // and a bus label from BusTypeText. If the query throws, the error is logged and the
            // drives read so far are still returned. Devices whose Size is missing, zero or not
            // convertible are dropped with a warning, so every returned drive has a positive
            // SizeBytes.
            var list = new List<DiskHealth>();
            try
            {
                using (var s = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (System.Management.ManagementObject o in s.Get())
                    {
                        var d = new DiskHealth();
                        // A null Index converts to 0; only a value that fails conversion falls
                        // back to the position in the list.
                        try { d.Index = Convert.ToInt32(o["Index"]); } catch { d.Index = list.Count; }
                        d.Model = (Convert.ToString(o["Model"]) ?? "").Trim().Trim('\0', ' ');
                        d.Serial = (Convert.ToString(o["SerialNumber"]) ?? "").Trim();
                        d.Pnp = (Convert.ToString(o["PNPDeviceID"]) ?? "").Trim();
                        d.RawIface = (Convert.ToString(o["InterfaceType"]) ?? "").Trim();
                        try { d.SizeBytes = Convert.ToInt64(o["Size"] ?? 0L); } catch { d.SizeBytes = 0; }
                        d.Bus = BusTypeText(d.RawIface, d.Pnp);
                        list.Add(d);
                    }
                }
            }
            catch (Exception ex) { Logger.Err("读取磁盘列表失败：" + ex.Message); }
            var kept = new List<DiskHealth>();
            foreach (var d in list) {
                if (d.SizeBytes <= 0) {
                    Logger.Warn("已跳过无容量占位设备（不计入硬盘）：" + d.Model);
                    continue;
                } else { kept.Add(d); }
            }
            return kept;
        }

        /// <summary>
        /// Picks a bus label in a fixed order: the PNP ID is checked for USBSTOR and NVME before
        /// InterfaceType. So "SCSI\DISK&amp;VEN_NVME&amp;PROD_X" gives "NVMe" even with
        /// InterfaceType "SCSI", while "SCSI\DISK&amp;VEN_ABC" gives "SATA". An empty InterfaceType
        /// with no PNP hint gives "未知", and any other InterfaceType is returned as it stands.
        /// </summary>
        private static string BusTypeText(string rawIface, string pnp)
        {
            string p = (pnp ?? "").ToUpperInvariant();
            if (p.Contains("USBSTOR")) return "USB";
            if (p.Contains("NVME")) return "NVMe";
            if (rawIface.Equals("USB", StringComparison.OrdinalIgnoreCase)) return "USB";
            if (rawIface.Equals("1394", StringComparison.OrdinalIgnoreCase)) return "1394";
            if (p.Contains("SCSI") || rawIface.Equals("IDE", StringComparison.OrdinalIgnoreCase)) return "SATA";
            return string.IsNullOrEmpty(rawIface) ? "未知" : rawIface;
        }

        // ============================================================
        //  smartctl --scan-open + -a -j（逐设备，解析 JSON）
        // ============================================================
        private static List<DiskHealth> ReadBySmartctl(string exe)
        {
            // Runs smartctl --scan-open, then smartctl -a -j for each listed device, each with a
            // 30 second timeout, and parses each JSON answer into a DiskHealth. A device with no
            // output, unparseable JSON or an exception is logged and skipped, so the list holds
            // only devices that parsed. An empty scan returns an empty list, which ScanDisks
            // treats as zero matches.
            var list = new List<DiskHealth>();
            string scan = Cmd.RunEx(exe, "--scan-open", 30000, Encoding.UTF8, false);
            if (string.IsNullOrWhiteSpace(scan)) { Logger.Warn("smartctl --scan-open 无输出"); return list; }

            foreach (var raw in scan.Split(new[] { '\n' }))
            {
                // A scan line reads like "/dev/sda -d ata # comment": text after '#' is cut off,
                // the first token is the device, and the token after "-d" is its type. Lines not
                // starting with "/dev/" are ignored, and Trim also drops the '\r' left by
                // splitting on '\n'.
                string line = raw.Trim();
                if (!line.StartsWith("/dev/")) continue;
                string clean = line.Split(new[] { '#' })[0].Trim();
                var parts = clean.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                string dev = parts[0];
                string dtype = "";
                // The bound i + 1 < Length guarantees parts[i + 1] exists. ["/dev/sda", "-d",
                // "ata"] gives "ata", while a trailing "-d" with nothing after it leaves dtype
                // empty.
                for (int i = 1; i + 1 < parts.Length; i++)
                    if (parts[i] == "-d") { dtype = parts[i + 1]; break; }

                try
                {
                    string args = "-a -j " + dev + (string.IsNullOrEmpty(dtype) ? "" : (" -d " + dtype));
                    Logger.Info("读取 " + dev + (string.IsNullOrEmpty(dtype) ? "" : ("（-d " + dtype + "）")) + " 完整 SMART...");
                    string json = Cmd.RunEx(exe, args, 30000, Encoding.UTF8, false);
                    if (string.IsNullOrWhiteSpace(json)) { Logger.Warn("smartctl 无输出：" + dev); continue; }
                    var d = ParseSmartctlJson(json, dev);
                    if (d != null) list.Add(d);
                }
                catch (Exception ex) { Logger.Warn("smartctl 读取 " + dev + " 失败：" + ex.Message); }
            }
            return list;
        }

        /// <summary>
        /// Builds a DiskHealth from one smartctl JSON document. Text outside the outermost braces
        /// is cut off first, and null is returned if no brace pair exists; a parse error propagates
        /// to ReadBySmartctl. Each numeric read checks the JSON kind and swallows conversion
        /// errors, so a missing or out-of-range value leaves its field null. Top-level fields come
        /// first, then the ATA table, then the NVMe log, which can replace earlier values.
        /// </summary>
        private static DiskHealth ParseSmartctlJson(string json, string dev)
        {
            int s = json.IndexOf('{'), e = json.LastIndexOf('}');
            if (s < 0 || e <= s) return null;
            json = json.Substring(s, e - s + 1);
            var d = new DiskHealth { Source = "smartctl", SmartOk = true };
            bool attrSaysSsd = false, attrSaysHdd = false, isNvme = false;

            using (var doc = System.Text.Json.JsonDocument.Parse(json))
            {
                var root = doc.RootElement;
                d.Model = JStr(root, "model_name");
                d.Serial = JStr(root, "serial_number");

                if (root.TryGetProperty("device", out var devEl))
                {
                    string proto = JStr(devEl, "protocol");
                    string dtype = JStr(devEl, "type");
                    // Bus is the upper-cased protocol, or the device type when protocol is empty,
                    // so "NVMe" becomes "NVME". The media test at the end of this method compares
                    // against that upper-case form.
                    d.Bus = !string.IsNullOrEmpty(proto) ? proto.ToUpperInvariant() : dtype.ToUpperInvariant();
                }
                if (root.TryGetProperty("user_capacity", out var capEl) && capEl.TryGetProperty("bytes", out var capv) && capv.ValueKind == System.Text.Json.JsonValueKind.Number)
                    if (d.SizeBytes <= 0) try { d.SizeBytes = capv.GetInt64(); } catch { }
                if (root.TryGetProperty("smart_status", out var ss) && ss.TryGetProperty("passed", out var pv) &&
                    (pv.ValueKind == System.Text.Json.JsonValueKind.True || pv.ValueKind == System.Text.Json.JsonValueKind.False))
                    d.Passed = pv.GetBoolean();
                if (root.TryGetProperty("temperature", out var tp) && tp.TryGetProperty("current", out var tcv) && tcv.ValueKind == System.Text.Json.JsonValueKind.Number)
                    try { d.TempC = tcv.GetInt32(); } catch { }
                if (root.TryGetProperty("power_on_time", out var poh) && poh.TryGetProperty("hours", out var hv) && hv.ValueKind == System.Text.Json.JsonValueKind.Number)
                    try { d.Hours = hv.GetInt64(); } catch { }
                if (root.TryGetProperty("power_cycle_count", out var pcc) && pcc.ValueKind == System.Text.Json.JsonValueKind.Number)
                    try { d.PowerCycles = pcc.GetInt64(); } catch { }
                if (root.TryGetProperty("rotation_rate", out var rr) && rr.ValueKind == System.Text.Json.JsonValueKind.Number)
                    try { d.RotationRate = rr.GetInt32(); } catch { }

                // ---- ATA 属性表 ----
                if (root.TryGetProperty("ata_smart_attributes", out var ata) && ata.TryGetProperty("table", out var tbl) && tbl.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    foreach (var a in tbl.EnumerateArray())
                    {
                        int id = 0;
                        if (a.TryGetProperty("id", out var idEl) && idEl.ValueKind == System.Text.Json.JsonValueKind.Number)
                            try { id = idEl.GetInt32(); } catch { }
                        string name = JStr(a, "name");
                        long raw = 0; string rstr = "";
                        if (a.TryGetProperty("raw", out var rawEl))
                        {
                            rstr = JStr(rawEl, "string");
                            if (rawEl.TryGetProperty("value", out var rv) && rv.ValueKind == System.Text.Json.JsonValueKind.Number)
                                try { raw = rv.GetInt64(); } catch { }
                        }
                        int value = 0, worst = 0;
                        if (a.TryGetProperty("value", out var vEl) && vEl.ValueKind == System.Text.Json.JsonValueKind.Number) try { value = vEl.GetInt32(); } catch { }
                        if (a.TryGetProperty("worst", out var wEl) && wEl.ValueKind == System.Text.Json.JsonValueKind.Number) try { worst = wEl.GetInt32(); } catch { }

                        d.AttrCount++;
                        // One row per attribute for the full table: the ID padded to 4, the name
                        // to 32, current and worst values to 5, then the raw string as smartctl
                        // printed it.
                        d.AttrLines.Add(string.Format("ID{0,-4}{1,-32}当前{2,-5}最差{3,-5}原始 {4}", id, name, value, worst, rstr));

                        // Attribute names and IDs vote for SSD or HDD. The votes are used at the
                        // end only when rotation rate and NVMe do not decide, and only when
                        // exactly one side voted.
                        string nm = (name ?? "").ToUpperInvariant();
                        if (nm.Contains("WEAR") || nm.Contains("NAND") || nm.Contains("HOST_WRITE") || nm.Contains("HOST_READ") ||
                            nm.Contains("RESERVD_SPACE") || nm.Contains("BAD_BLOCK") || nm.Contains("PE_CYCLES") || nm.Contains("ERASE_FAIL") || nm.Contains("PROGRAM_FAIL") ||
                            (id >= 165 && id <= 174) || id == 230 || id == 231 || id == 232 || id == 233 || id == 234 || id == 241 || id == 242 || id == 244)
                            attrSaysSsd = true;
                        if (nm.Contains("SPIN_UP") || nm.Contains("START_STOP") || nm.Contains("SEEK_") || nm.Contains("HIGH_FLY") ||
                            nm.Contains("LOAD_CYCLE") || nm.Contains("G-SENSE") || nm.Contains("POWER-OFF_RETRACT") || nm.Contains("SPIN_RETRY") ||
                            id == 3 || id == 4 || id == 7 || id == 10 || id == 22 || id == 189 || id == 191 || id == 192 || id == 193)
                            attrSaysHdd = true;

                        // Maps attribute IDs to fields. IDs 9, 12 and 194 fill only fields the
                        // top-level JSON left empty, while the others overwrite.
                        switch (id)
                        {
                            case 4: d.StartStops = raw; break;
                            case 5: d.Realloc = raw; break;
                            case 9: if (!d.Hours.HasValue) d.Hours = raw; break;
                            case 12: if (!d.PowerCycles.HasValue) d.PowerCycles = raw; break;
                            // Only the low byte of the raw value is taken as the temperature, so
                            // raw 0x0000_0014_0023 gives 0x23, which is 35.
                            case 194: if (!d.TempC.HasValue) d.TempC = (int)LowByte(raw); break;
                            case 197: d.Pending = raw; break;
                            // Attribute 198 fills both OnlineUncorrect and Uncorrect; an NVMe log,
                            // if present, later replaces Uncorrect with media_errors.
                            case 198: d.OnlineUncorrect = raw; d.Uncorrect = raw; break;
                            case 199: d.Crc = raw; break;
                            // Total_LBAs_* count 512-byte sectors and are converted; other names are taken as GB.
                            case 241: d.HostWritesGb = nm.Contains("LBA") ? SectorsToGb(raw) : raw; break;
                            // As with 241, a name containing LBA means sectors: raw 2,000,000,000
                            // gives 2,000,000,000 × 512 / 10^9 = 1,024 GB.
                            case 242: d.HostReadsGb = nm.Contains("LBA") ? SectorsToGb(raw) : raw; break;
                        }
                        if (nm.Contains("WEAR") || nm.Contains("LIFE") || nm.Contains("REMAINING") || nm.Contains("HEALTH"))
                        {
                            // The normalized value is used, since the raw value of a wear attribute
                            // is often an erase count or zero. For example, value 97 with raw 35
                            // gives 97%. Results outside 0..100 are ignored, and the first matching
                            // attribute wins.
                            if (value >= 0 && value <= 100) { if (!d.LifeLeftPct.HasValue) d.LifeLeftPct = value; }
                        }
                        // NAND writes are taken as the raw value with no unit conversion.
                        if (nm.Contains("NAND_GB_WRITTEN") || nm.Contains("NAND_WRITES")) d.NandWritesGb = raw;
                    }
                }

                // ---- NVMe 健康日志 ----
                if (root.TryGetProperty("nvme_smart_health_information_log", out var nv) && nv.ValueKind == System.Text.Json.JsonValueKind.Object)
                {
                    // Values from the NVMe health log overwrite earlier ones whenever present:
                    // percentage_used resets LifeLeftPct, and power_on_hours, power_cycles,
                    // media_errors and the data-unit totals replace the earlier values.
                    // Temperature here is in kelvin and is used only when the top-level reading
                    // was absent, so 310 becomes 37 ℃.
                    isNvme = true;
                    if (nv.TryGetProperty("temperature", out var ntemp) && ntemp.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { if (!d.TempC.HasValue) d.TempC = ntemp.GetInt32() - 273; } catch { }
                    if (nv.TryGetProperty("percentage_used", out var pu) && pu.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.UsedPct = pu.GetInt32(); d.LifeLeftPct = Math.Max(0, 100 - d.UsedPct.Value); } catch { }
                    if (nv.TryGetProperty("available_spare", out var sp) && sp.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.SparePct = sp.GetInt32(); } catch { }
                    if (nv.TryGetProperty("data_units_written", out var duw) && duw.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.HostWritesGb = duw.GetInt64() * 512000L / 1000000000L; } catch { }
                    if (nv.TryGetProperty("data_units_read", out var dur) && dur.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.HostReadsGb = dur.GetInt64() * 512000L / 1000000000L; } catch { }
                    if (nv.TryGetProperty("power_on_hours", out var nvPoh) && nvPoh.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.Hours = nvPoh.GetInt64(); } catch { }
                    if (nv.TryGetProperty("power_cycles", out var nvPcc) && nvPcc.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.PowerCycles = nvPcc.GetInt64(); } catch { }
                    if (nv.TryGetProperty("media_errors", out var me) && me.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.Uncorrect = me.GetInt64(); } catch { }
                    if (nv.TryGetProperty("unsafe_shutdowns", out var us) && us.ValueKind == System.Text.Json.JsonValueKind.Number)
                        try { d.StartStops = us.GetInt64(); } catch { }
                }
            }

            // Media type in priority order: a reported rotation rate (0 means SSD, anything else
            // HDD), then NVMe, then the attribute votes. With no decision, IsSsd stays null, so
            // MergeSmart keeps the WMI-side value and FinalizeMedia can still try.
            if (d.RotationRate.HasValue) {
                d.IsSsd = d.RotationRate.Value == 0;
                d.MediaWhy = d.IsSsd.Value ? "转速 0 RPM（固态特征）" : "转速 " + d.RotationRate.Value + " RPM（机械特征）";
            } else if (isNvme || d.Bus == "NVME") {
                d.IsSsd = true; d.MediaWhy = "NVMe 协议（固态）";
            } else if (attrSaysSsd && !attrSaysHdd) {
                d.IsSsd = true; d.MediaWhy = "SMART 含固态特征属性";
            } else if (attrSaysHdd && !attrSaysSsd) {
                d.IsSsd = false; d.MediaWhy = "SMART 含机械盘特征属性";
            }
            return d;
        }

        // ============================================================
        //  设备 ↔ WMI 盘 匹配（序列号优先，回落型号包含）
        // ============================================================
        private static DiskHealth MatchSmartDevice(List<DiskHealth> smart, DiskHealth disk)
        {
            // Finds the smartctl record for a WMI drive by normalized text. A serial of at least 4
            // characters must match exactly. Failing that, a model of at least 6 characters is
            // tried for an exact match and then for containment either way. For example, WMI "ABC
            // DEF-1234 1TB" normalizes to "ABCDEF12341TB", which contains smartctl's "ABCDEF1234".
            // Shorter strings skip a step, and null means no match.
            string ds = Norm(disk.Serial);
            string dm = Norm(disk.Model);
            if (ds.Length >= 4)
            {
                var m = smart.FirstOrDefault(s => Norm(s.Serial) == ds);
                if (m != null) return m;
            }
            if (dm.Length >= 6)
            {
                var m = smart.FirstOrDefault(s => Norm(s.Model) == dm);
                if (m != null) return m;
                m = smart.FirstOrDefault(s => { string sn = Norm(s.Model); return sn.Length >= 6 && (sn.Contains(dm) || dm.Contains(sn)); });
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>
        /// Copies a smartctl record onto the WMI drive. All SMART fields are copied outright, nulls
        /// included. Serial is filled only when WMI had none, and a positive size replaces the WMI
        /// size. Bus is replaced only when WMI gave nothing or "SATA", so WMI's "USB" and "NVMe"
        /// labels stay. Model is not copied, IsSsd is copied only when smartctl decided it, and
        /// AttrLines becomes the source's list object.
        /// </summary>
        private static void MergeSmart(DiskHealth dst, DiskHealth src)
        {
            dst.SmartOk = true; dst.Source = "smartctl";
            if (string.IsNullOrEmpty(dst.Serial) && !string.IsNullOrEmpty(src.Serial)) dst.Serial = src.Serial;
            if (src.SizeBytes > 0) dst.SizeBytes = src.SizeBytes;
            if (string.IsNullOrEmpty(dst.Bus) || dst.Bus == "SATA") { if (!string.IsNullOrEmpty(src.Bus)) dst.Bus = src.Bus; }
            dst.Passed = src.Passed;
            dst.TempC = src.TempC; dst.Hours = src.Hours; dst.PowerCycles = src.PowerCycles; dst.StartStops = src.StartStops;
            dst.RotationRate = src.RotationRate;
            dst.Realloc = src.Realloc; dst.Pending = src.Pending; dst.Uncorrect = src.Uncorrect; dst.Crc = src.Crc; dst.OnlineUncorrect = src.OnlineUncorrect;
            dst.LifeLeftPct = src.LifeLeftPct; dst.UsedPct = src.UsedPct; dst.SparePct = src.SparePct;
            dst.HostWritesGb = src.HostWritesGb; dst.HostReadsGb = src.HostReadsGb; dst.NandWritesGb = src.NandWritesGb;
            dst.AttrCount = src.AttrCount; dst.AttrLines = src.AttrLines;
            if (src.IsSsd.HasValue) { dst.IsSsd = src.IsSsd; dst.MediaWhy = src.MediaWhy; }
        }

        // ============================================================
        //  系统接口回落（PhysicalDisk + FailurePredict + VendorSpecific）
        // ============================================================
        private static void FillFromSystemApi(DiskHealth dh, Dictionary<string, string[]> phys,
            Dictionary<string, byte[]> dataMap, Dictionary<string, bool> failMap)
        {
            // Fills a drive that smartctl did not cover, from three sources: the PhysicalDisk map
            // (health word, temperature, wear, hours, media type), the failure-prediction flag,
            // and the vendor attribute bytes. Any exception becomes a note on this drive, so the
            // remaining drives are still processed.
            try
            {
                string dmNorm = Norm(dh.Model);

                // PhysicalDisk（健康状态/温度/MediaType/已用寿命/通电时间）
                string matchPd = null;
                // An exact FriendlyName match is tried first. Otherwise the first key whose
                // normalized text contains, or is contained in, the normalized model wins, with
                // both at least 6 characters long. The array layout is {MediaType, HealthStatus,
                // Temperature, Wear, PowerOnHours}, as built by CollectPhysicalDisks.
                if (phys.ContainsKey(dh.Model)) matchPd = dh.Model;
                else foreach (var kv in phys)
                {
                    string kn = Norm(kv.Key);
                    if (kn.Length >= 6 && dmNorm.Length >= 6 && (kn.Contains(dmNorm) || dmNorm.Contains(kn))) { matchPd = kv.Key; break; }
                }
                if (matchPd != null)
                {
                    var pd = phys[matchPd];
                    dh.HealthWord = pd[1];
                    if (!string.IsNullOrEmpty(pd[2]) && int.TryParse(pd[2], out int tv)) dh.TempC = tv;
                    if (!string.IsNullOrEmpty(pd[4]) && long.TryParse(pd[4], out long ph)) dh.Hours = ph;
                    // Wear counts only from 0 to 100. It becomes UsedPct and, when no life value
                    // exists, LifeLeftPct = 100 − wear, so wear 12 gives 88%.
                    if (!string.IsNullOrEmpty(pd[3]) && int.TryParse(pd[3], out int wearPct) && wearPct >= 0 && wearPct <= 100)
                    {
                        dh.UsedPct = wearPct;
                        if (!dh.LifeLeftPct.HasValue) dh.LifeLeftPct = Math.Max(0, 100 - wearPct);
                    }
                    if (!string.IsNullOrEmpty(pd[0]))
                    {
                        // MediaType is matched by substring. An empty value, including
                        // "Unspecified" emptied in CollectPhysicalDisks, leaves IsSsd for
                        // FinalizeMedia.
                        if (pd[0].IndexOf("SSD", StringComparison.OrdinalIgnoreCase) >= 0) { dh.IsSsd = true; dh.MediaWhy = "系统存储接口报告 SSD"; }
                        else if (pd[0].IndexOf("HDD", StringComparison.OrdinalIgnoreCase) >= 0) { dh.IsSsd = false; dh.MediaWhy = "系统存储接口报告 HDD"; }
                    }
                }

                // FailurePredictData（VendorSpecific，最细的 SMART 原始数据）
                byte[] data = null;
                bool? pf = null;
                // The prediction maps use the same normalized containment rule against
                // InstanceName, and the first hit in dictionary enumeration order wins.
                foreach (var kv in dataMap)
                {
                    string kn = Norm(kv.Key);
                    if (kn.Length >= 6 && dmNorm.Length >= 6 && (kn.Contains(dmNorm) || dmNorm.Contains(kn))) { data = kv.Value; break; }
                }
                foreach (var kv in failMap)
                {
                    string kn = Norm(kv.Key);
                    if (kn.Length >= 6 && dmNorm.Length >= 6 && (kn.Contains(dmNorm) || dmNorm.Contains(kn))) { pf = kv.Value; break; }
                }
                // A failure-prediction flag alone marks SMART as read: PredictFailure true sets
                // Passed to false, which JudgeDisk reports as Err.
                if (pf.HasValue) { dh.Passed = !pf.Value; dh.SmartOk = true; dh.Source = "系统接口"; }

                // ParseSmart returns an empty map for null or short data, so a drive with no
                // matching attribute bytes goes to the note branches below.
                var attrs = ParseSmart(data);
                if (attrs.Count > 0)
                {
                    dh.SmartOk = true;
                    if (dh.Source == "—") dh.Source = "系统接口";
                    dh.AttrCount = attrs.Count;
                    // Values already set from PhysicalDisk win for hours, temperature and life.
                    // Start/stop, reallocated, pending, uncorrectable and CRC counts from the
                    // attribute bytes overwrite whatever was there.
                    if (!dh.Hours.HasValue && attrs.ContainsKey(9)) dh.Hours = attrs[9];
                    if (attrs.ContainsKey(4)) dh.StartStops = attrs[4];
                    if (!dh.PowerCycles.HasValue && attrs.ContainsKey(12)) dh.PowerCycles = attrs[12];
                    if (attrs.ContainsKey(5)) dh.Realloc = attrs[5];
                    if (attrs.ContainsKey(197)) dh.Pending = attrs[197];
                    if (attrs.ContainsKey(198)) { dh.OnlineUncorrect = attrs[198]; dh.Uncorrect = attrs[198]; }
                    if (attrs.ContainsKey(199)) dh.Crc = attrs[199];
                    if (!dh.TempC.HasValue && attrs.ContainsKey(194)) dh.TempC = (int)LowByte(attrs[194]);
                    // The low byte of attribute 231 is taken as remaining life only when it is 100
                    // or less, so 0x5F gives 95%.
                    if (!dh.LifeLeftPct.HasValue && attrs.ContainsKey(231)) { long v = LowByte(attrs[231]); if (v <= 100) dh.LifeLeftPct = (int)v; }
                    // Attributes 241/242 are taken as 512-byte sector counts, as most drives report them.
                    if (!dh.HostWritesGb.HasValue && attrs.ContainsKey(241)) dh.HostWritesGb = SectorsToGb(attrs[241]);
                    if (!dh.HostReadsGb.HasValue && attrs.ContainsKey(242)) dh.HostReadsGb = SectorsToGb(attrs[242]);
                }
                else if (data != null && data.Length > 0)
                {
                    dh.Notes.Add("SMART 数据已读到但属性表解析为空，建议用 smartctl / CrystalDiskInfo 复查");
                }
                if (!dh.SmartOk) dh.Notes.Add("系统接口未返回可用 SMART（新款 NVMe 常见），建议用 smartctl / CrystalDiskInfo 复查");
            }
            catch (Exception ex) { dh.Notes.Add("系统接口读取异常：" + ex.Message); }
        }

        // ============================================================
        //  介质类型兜底推断（SMART 无法判定时旧规则补缺）
        // ============================================================
        private static void FinalizeMedia(DiskHealth dh)
        {
            // Guesses the media type only for drives still undecided. An NVMe bus or PNP ID means
            // SSD, and USB is left null with an explanatory reason. Otherwise the upper-cased
            // model is checked for substrings from two keyword lists, and only a hit in exactly
            // one list decides. Short keys match anywhere, so a model "ABC WDS500" hits both "WDS"
            // and "WD" and stays undecided.
            if (dh.IsSsd.HasValue) return;
            string model = (dh.Model ?? "").ToUpperInvariant();
            string pnp = (dh.Pnp ?? "").ToUpperInvariant();
            if (dh.Bus == "NVMe" || pnp.Contains("NVME")) { dh.IsSsd = true; dh.MediaWhy = "NVMe 接口"; return; }
            if (dh.Bus == "USB") { dh.IsSsd = null; dh.MediaWhy = "USB 外接设备，无法判定介质类型"; return; }

            string[] ssdKey = { "SSD", "SOLID STATE", "NVME", "MZ-", "MZV", "SDSSD", "WDS", "CT", "KINGSTON SA", "KIOXIA",
                "SAMSUNG SSD", "ADATA SU", "SPCC", "NETAC", "FANXIANG", "ZHITAI", "COLORFUL SL", "BIWIN", "RAMAXEL", "LITEON", "SK HYNIX" };
            string[] hddKey = { "ST", "WD", "TOSHIBA DT", "DT01", "MG0", "HGST", "HTS", "SEAGATE", "HDD", "BARRACUDA", "WD BLUE", "WD GREEN", "WD RED" };
            bool ssdHit = ssdKey.Any(k => model.Contains(k));
            bool hddHit = hddKey.Any(k => model.Contains(k));
            if (ssdHit && !hddHit) { dh.IsSsd = true; dh.MediaWhy = "型号特征匹配固态"; }
            else if (hddHit && !ssdHit) { dh.IsSsd = false; dh.MediaWhy = "型号特征匹配机械"; }
            else dh.MediaWhy = "无法判定介质类型（SMART 不可读）";
        }

        // ============================================================
        //  结果渲染
        // ============================================================
        private static List<DiskLine> RenderDisks(List<DiskHealth> disks, bool showFull, DiskScanResult res)
        {
            // Builds each drive's rows in a fixed order: header, serial and media reason,
            // temperature and usage, life, I/O totals, error counters, CRC note, notes, verdict,
            // optional full table, blank separator. Each JudgeDisk verdict sets res.AnyErr or
            // res.AnyWarn. The summary row is inserted at index 0 only after the loop because it
            // depends on those flags.
            var lines = new List<DiskLine>();
            foreach (var d in disks)
            {
                string mediaText = d.IsSsd == true ? "SSD 固态" : (d.IsSsd == false ? "HDD 机械" : "介质未知");
                // RPM is appended only for drives judged HDD that reported a rotation rate.
                if (d.IsSsd == false && d.RotationRate.HasValue) mediaText += " " + d.RotationRate.Value + " RPM";
                lines.Add(new DiskLine { Text = $"磁盘{d.Index}： {d.Model}  ({FormatSize(d.SizeBytes)}, {mediaText}, {d.Bus})  [来源 {d.Source}]", Status = "Info" });
                lines.Add(new DiskLine { Text = "　　　序列号：" + (string.IsNullOrEmpty(d.Serial) ? "不可读" : d.Serial) +
                    "　　介质判定：" + (string.IsNullOrEmpty(d.MediaWhy) ? "—" : d.MediaWhy), Status = "Info" });

                var parts = new List<string>();
                if (d.TempC.HasValue) parts.Add("温度 " + d.TempC.Value + " ℃");
                // YearsOf adds a years note from 8,760 hours up, so 13,140 hours shows "（约 1.5
                // 年）".
                if (d.Hours.HasValue) parts.Add("通电 " + d.Hours.Value + " 小时" + YearsOf(d.Hours.Value));
                if (d.PowerCycles.HasValue) parts.Add("通电次数 " + d.PowerCycles.Value + " 次");
                // StartStops holds NVMe unsafe shutdowns for SSDs and start/stop counts otherwise,
                // so the label follows IsSsd.
                if (d.StartStops.HasValue) parts.Add((d.IsSsd == true ? "异常关机 " : "启停次数 ") + d.StartStops.Value + " 次");
                // This row is Warn only when temperature is at least 60 ℃; the other values on it
                // never change its status.
                if (parts.Count > 0) lines.Add(new DiskLine { Text = "　　　" + string.Join("　", parts), Status = TempStatus(d.TempC) });

                var life = new List<string>();
                // The life row requires SmartOk. Within it, remaining life is preferred and used
                // life is shown only when remaining is null, and life and spare appear only for
                // SSDs.
                if (d.SmartOk)
                {
                    if (d.Passed.HasValue) life.Add("SMART 自评 " + (d.Passed.Value ? "通过（PASSED）" : "未通过（FAILED）"));
                    if (d.IsSsd == true)
                    {
                        if (d.LifeLeftPct.HasValue) life.Add("剩余寿命 " + d.LifeLeftPct.Value + "%");
                        else if (d.UsedPct.HasValue) life.Add("已用寿命 " + d.UsedPct.Value + "%（剩余 " + Math.Max(0, 100 - d.UsedPct.Value) + "%）");
                        if (d.SparePct.HasValue) life.Add("备用空间 " + d.SparePct.Value + "%");
                    }
                    if (d.AttrCount > 0) life.Add("SMART 属性 " + d.AttrCount + " 项");
                }
                if (life.Count > 0) lines.Add(new DiskLine { Text = "　　　" + string.Join("　", life), Status = LifeStatus(d) });

                if (d.HostWritesGb.HasValue || d.HostReadsGb.HasValue || d.NandWritesGb.HasValue)
                {
                    var io = new List<string>();
                    if (d.HostWritesGb.HasValue) io.Add("主机写入 " + FormatGb(d.HostWritesGb.Value));
                    if (d.HostReadsGb.HasValue) io.Add("主机读取 " + FormatGb(d.HostReadsGb.Value));
                    if (d.NandWritesGb.HasValue) io.Add("NAND 写入 " + FormatGb(d.NandWritesGb.Value));
                    lines.Add(new DiskLine { Text = "　　　" + string.Join("　", io), Status = "Info" });
                }

                if (d.Realloc.HasValue || d.Pending.HasValue || d.Uncorrect.HasValue || d.Crc.HasValue)
                {
                    var rec = new List<string>();
                    if (d.Realloc.HasValue) rec.Add("重映射扇区 " + d.Realloc.Value);
                    if (d.Pending.HasValue) rec.Add("待映射扇区 " + d.Pending.Value);
                    if (d.Uncorrect.HasValue) rec.Add("不可纠正错误 " + d.Uncorrect.Value);
                    if (d.Crc.HasValue) rec.Add("接口CRC错误 " + d.Crc.Value);
                    // CRC errors are left out of this warning test; a positive count only adds the
                    // cable note below.
                    bool bad = (d.Realloc ?? 0) > 0 || (d.Pending ?? 0) > 0 || (d.Uncorrect ?? 0) > 0;
                    lines.Add(new DiskLine { Text = "　　　" + string.Join("　", rec), Status = bad ? "Warn" : "Info" });
                }
                if (d.Crc.HasValue && d.Crc.Value > 0)
                    lines.Add(new DiskLine { Text = "　　　注：接口CRC错误通常由数据线/接口接触不良引起，非盘体故障，建议更换 SATA 线", Status = "Info" });

                foreach (var n in d.Notes) lines.Add(new DiskLine { Text = "　　　注：" + n, Status = "Warn" });

                string judge = JudgeDisk(d, out string jc);
                // A Warn verdict does not clear AnyErr, so after several drives both flags can be
                // true; the summary tests AnyErr first.
                if (jc == "Err") res.AnyErr = true; else if (jc == "Warn") res.AnyWarn = true;
                lines.Add(new DiskLine { Text = "　　　▶ 健康结论：" + judge, Status = jc });

                if (showFull && d.AttrLines.Count > 0)
                {
                    lines.Add(new DiskLine { Text = "　　　── 完整 SMART 属性表（" + d.AttrLines.Count + " 项）──", Status = "Info" });
                    foreach (var al in d.AttrLines) lines.Add(new DiskLine { Text = "　　　" + al, Status = "Info" });
                }
                lines.Add(new DiskLine { Text = "", Status = "Info" });
            }

            // The drive count appears only in the all-healthy summary.
            string summary = res.AnyErr ? "⚠ 检测发现危险级硬盘，请立即备份数据！" : (res.AnyWarn ? "有硬盘存在警告指标，详见下方。" : "全部硬盘健康。共 " + disks.Count + " 块。");
            lines.Insert(0, new DiskLine { Text = summary + "（数据来源：" + res.Engine + "）",
                Status = res.AnyErr ? "Err" : (res.AnyWarn ? "Warn" : "Ok") });
            return lines;
        }

        // ============================================================
        //  健康判定
        // ============================================================
        private static string JudgeDisk(DiskHealth dh, out string color)
        {
            // Returns the verdict text and its status in priority order. A failed self-assessment,
            // then an "Unhealthy" health word, both give Err. Next come all warning conditions
            // joined with "；", then Warn for unreadable SMART, otherwise Ok. LifeLeftPct 18 with
            // TempC 45 gives "警告：剩余寿命仅 18%。建议备份数据并持续观察". Warnings are checked before SMART
            // readability, so a hot drive without SMART reports its temperature.
            if (dh.Passed.HasValue && !dh.Passed.Value)
            { color = "Err"; return "危险！SMART 自评未通过（预测即将失效），请立即备份数据并更换硬盘"; }
            if (!string.IsNullOrEmpty(dh.HealthWord) && dh.HealthWord.IndexOf("Unhealthy", StringComparison.OrdinalIgnoreCase) >= 0)
            { color = "Err"; return "危险！系统报告硬盘状态为 Unhealthy，请立即备份数据并更换硬盘"; }

            var warns = new List<string>();
            if ((dh.Realloc ?? 0) > 0) warns.Add("存在重映射扇区 " + dh.Realloc.Value + " 个");
            if ((dh.Pending ?? 0) > 0) warns.Add("存在待映射扇区 " + dh.Pending.Value + " 个");
            if ((dh.Uncorrect ?? 0) > 0) warns.Add("存在不可纠正错误 " + dh.Uncorrect.Value + " 次");
            if (dh.LifeLeftPct.HasValue && dh.LifeLeftPct.Value <= 20) warns.Add("剩余寿命仅 " + dh.LifeLeftPct.Value + "%");
            if (dh.TempC.HasValue && dh.TempC.Value >= 60) warns.Add("温度偏高 " + dh.TempC.Value + " ℃");
            if (dh.SparePct.HasValue && dh.SparePct.Value < 10) warns.Add("备用空间仅 " + dh.SparePct.Value + "%");

            if (warns.Count > 0) { color = "Warn"; return "警告：" + string.Join("；", warns) + "。建议备份数据并持续观察"; }
            if (!dh.SmartOk) { color = "Warn"; return "SMART 数据不可读，无法评估（建议用 CrystalDiskInfo / 硬盘哨兵复查）"; }
            color = "Ok"; return "健康";
        }

        /// <summary>
        /// TempStatus and LifeStatus reuse JudgeDisk's thresholds (60 ℃, 20% life, 10% spare) so
        /// row colours agree with the verdict; a changed threshold has to be changed in both
        /// places.
        /// </summary>
        private static string TempStatus(int? t) { return t.HasValue && t.Value >= 60 ? "Warn" : "Info"; }
        private static string LifeStatus(DiskHealth dh) {
            if (dh.LifeLeftPct.HasValue && dh.LifeLeftPct.Value <= 20) return "Warn";
            if (dh.SparePct.HasValue && dh.SparePct.Value < 10) return "Warn";
            return "Info";
        }

        // ============================================================
        //  格式化 / 工具
        // ============================================================
        private static string FormatSize(long bytes)
        {
            // Shows binary gigabytes (bytes / 1024³) labelled GB. 1,000,204,886,016 bytes gives
            // "931.5 GB"; from 1000 up decimals are dropped, so 2,000,398,934,016 bytes gives
            // "1863 GB". Zero or negative shows the unknown-capacity text.
            if (bytes <= 0) return "容量未知";
            double gb = bytes / 1024.0 / 1024.0 / 1024.0;
            if (gb >= 1000) return gb.ToString("0") + " GB";
            return gb.ToString("0.#") + " GB";
        }
        private static string FormatGb(long gb)
        {
            // From 1024 GB up, a TB figure is added using 1024, so 2048 gives "2048 GB（2.00 TB）".
            if (gb >= 1024) return gb + " GB（" + (gb / 1024.0).ToString("0.00") + " TB）";
            return gb + " GB";
        }
        private static string YearsOf(long hours)
        {
            // Uses 365-day years and shows nothing below one year: 8,760 hours gives "（约 1.0 年）",
            // while 8,759 gives an empty string.
            double years = hours / 24.0 / 365.0;
            return years >= 1 ? "（约 " + years.ToString("0.0") + " 年）" : "";
        }
        private static string JStr(System.Text.Json.JsonElement el, string name)
        {
            // Returns "" for a missing or non-string property and never null, so callers can
            // concatenate the result or call methods on it directly.
            if (el.TryGetProperty(name, out var v) && v.ValueKind == System.Text.Json.JsonValueKind.String)
                return v.GetString() ?? "";
            return "";
        }
        /// <summary>
        /// Keeps the lowest 8 bits, so 0x1234 gives 0x34.
        /// </summary>
        private static long LowByte(long v) { return v & 0xFF; }
        // 512 字节扇区数换算为 GB（十进制，与 NVMe 口径一致）
        private static long SectorsToGb(long sectors) { return sectors * 512L / 1000000000L; }
        /// <summary>
        /// Upper-cases and keeps only letters and digits, so "ab-12 c" becomes "AB12C", and null or
        /// empty gives "". All serial and model matching in this file compares these forms.
        /// </summary>
        private static string Norm(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder();
            string up = s.ToUpperInvariant();
            for (int i = 0; i < up.Length; i++)
            {
                char c = up[i];
                if (char.IsLetterOrDigit(c)) sb.Append(c);
            }
            return sb.ToString();
        }

        // 显示器 EDID 字节串（UTF-16）转字符串，截断到首个 \0
        internal static string BytesToStr(byte[] b)
        {
            if (b == null) return "";
            string s = Encoding.Unicode.GetString(b);
            int z = s.IndexOf('\0');
            return z >= 0 ? s.Substring(0, z) : s;
        }

        // ============================================================
        //  系统存储接口查询：PhysicalDisk（健康状态/温度/MediaType/磨损/时间）
        // ============================================================
        private static Dictionary<string, string[]> CollectPhysicalDisks()
        {
            // key=FriendlyName → {MediaType, HealthStatus, Temperature, Wear, PowerOnHours}
            var map = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // The script prints one line per disk,
                // FriendlyName|MediaType|HealthStatus|Temperature|Wear|PowerOnHours, with the last
                // three empty when the reliability counter gives nothing. Lines without a pipe,
                // with fewer than six fields or with an empty name are skipped, and a repeated
                // name keeps its last line. Empty output or any exception returns what was parsed
                // so far, possibly nothing.
                string ps = @"$ErrorActionPreference='SilentlyContinue';" +
                    @"Get-PhysicalDisk | ForEach-Object {$d=$_; $rc=$d | Get-StorageReliabilityCounter;" +
                    @"$w=''; if($rc -and $rc.Wear -ne $null){$w=[string]$rc.Wear};" +
                    @"$h=''; if($rc -and $rc.PowerOnHours -ne $null){$h=[string]$rc.PowerOnHours};" +
                    @"$t=''; if($rc -and $rc.Temperature -ne $null){$t=[string]$rc.Temperature};" +
                    @"Write-Output ($d.FriendlyName+'|'+$d.MediaType+'|'+$d.HealthStatus+'|'+$t+'|'+$w+'|'+$h) }";
                string txt = Cmd.RunPowerShell(ps, 60000);
                if (string.IsNullOrWhiteSpace(txt)) return map;
                foreach (var line in txt.Split(new[] { '\n' }))
                {
                    string l = line.Trim();
                    if (l.Length == 0 || l.IndexOf('|') < 0) continue;
                    var f = l.Split('|');
                    if (f.Length < 6 || string.IsNullOrWhiteSpace(f[0])) continue;
                    string media = f[1];
                    if (media == "Unspecified" || media.Length == 0) media = "";   // 虚拟设备回显"未指定"，视为未知
                    string temp = f[3];
                    string wear = f[4];
                    string hours = f[5];
                    map[f[0].Trim()] = new[] { media, f[2], temp, wear, hours };
                }
            }
            catch { }
            return map;
        }

        // ============================================================
        //  系统存储接口查询：MSStorageDriver_FailurePredictData（VendorSpecific）
        //  格式：每属性 12 字节（id,flags[2],value,worst,raw[6],reserved）
        //  判定依据：属性 ID ≠ 0 → 有效条目（遇 ID 为 0 即终止）
        // ============================================================
        private static Dictionary<int, long> ParseSmart(byte[] data)
        {
            // Reads 12-byte entries from the detected start until an entry with ID 0 or the end of
            // the data. The six raw bytes at i+5 are little-endian, so 10 27 00 00 00 00 gives
            // 0x2710 = 10000. When the raw value is zero, the byte at i+3 is stored instead. The
            // first entry for an ID wins, data under 14 bytes returns an empty map, and an
            // exception returns what was read.
            var m = new Dictionary<int, long>();
            if (data == null || data.Length < 14) return m;
            try
            {
                int off = DetectSmartTableStart(data);

                for (int i = off; i + 12 <= data.Length; i += 12)
                {
                    int id = data[i];
                    if (id == 0) break;                    // 遇全零条目即终止
                    long raw = 0;
                    for (int b = 0; b < 6; b++) raw |= ((long)data[i + 5 + b]) << (8 * b);
                    long val = (raw > 0) ? raw : data[i + 3];
                    if (!m.ContainsKey(id)) m[id] = val;
                }
            }
            catch { }
            return m;
        }

        // 自动判定属性表起始偏移（兼容驱动偏移差异）：优先偏移2，其次偏移12
        private static int DetectSmartTableStart(byte[] data)
        {
            // Offset 12 is chosen only if offset 2 yields fewer than 5 entries and offset 12
            // yields at least 5; otherwise 2 is used. For example, 3 entries at offset 2 and 20 at
            // offset 12 choose 12.
            if (CountSmartEntries(data, 2) >= 5) return 2;
            if (CountSmartEntries(data, 12) >= 5) return 12;
            return 2;
        }

        // 从 start 开始数连续有效 SMART 条目数（id 非 0 且 < 255），遇 0 或非法停止
        private static int CountSmartEntries(byte[] data, int start)
        {
            // Counts entries until ID 0 or the end of the data. An ID of 255 makes the whole count
            // 0, so that offset cannot be chosen.
            int entries = 0;
            for (int i = start; i + 12 <= data.Length; i += 12)
            {
                int id = data[i];
                if (id == 0) break;
                if (id > 0 && id < 255) entries++;
                else return 0;
            }
            return entries;
        }

        // ============================================================
        //  显卡显存回落（注册表 qwMemorySize → Adapter RAM，保持原口径）
        // ============================================================
        private static long GetGpuVramBytes(string gpuName, System.Management.ManagementObject gpu)
        {
            // Looks up the adapter memory size in the 64-bit registry view, under class subkeys
            // whose names start with "0". A subkey is skipped when its upper-cased, space-free
            // DriverDesc neither contains nor is contained in the GPU name; the test is dropped
            // when either is empty. The first positive qwMemorySize, stored as QWORD or DWORD, is
            // returned; otherwise WMI AdapterRAM, or 0 if conversion fails. Registry errors are
            // swallowed.
            string norm = (gpuName ?? "").ToUpper().Replace(" ", "");
            try
            {
                using (var view = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                using (var cls = view.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}"))
                {
                    if (cls != null)
                    {
                        foreach (var sub in cls.GetSubKeyNames())
                        {
                            if (!sub.StartsWith("0")) continue;   // 显卡类子项形如 0000 0001
                            using (var k = cls.OpenSubKey(sub))
                            {
                                if (k == null) continue;
                                string drv = Convert.ToString(k.GetValue("DriverDesc") ?? "").ToUpper().Replace(" ", "");
                                if (norm.Length > 0 && !string.IsNullOrEmpty(drv) && !norm.Contains(drv) && !drv.Contains(norm))
                                    continue;
                                object v = k.GetValue("HardwareInformation.qwMemorySize");
                                if (v is long lv && lv > 0) return lv;
                                if (v is int iv && iv > 0) return iv;
                            }
                        }
                    }
                }
            }
            catch { }
            try { return Convert.ToInt64(gpu["AdapterRAM"]); } catch { return 0; }
        }

        /// <summary>
        /// Starts an external disk tool by executable name through ToolLauncher, passing a display
        /// label.
        /// </summary>
        private void BtnCrystalDiskInfo_Click(object sender, RoutedEventArgs e)
            => ToolLauncher.Launch("DiskInfo64.exe", "CrystalDiskInfo 硬盘检测");
        private void BtnHdSentinel_Click(object sender, RoutedEventArgs e)
            => ToolLauncher.Launch("HDSentinel.exe", "硬盘哨兵 Hard Disk Sentinel");
        // 导出完整 SMART 原始报告（smartctl --scan-open + -x）
        private void BtnSmartctlFullReport_Click(object sender, RoutedEventArgs e)
        {
            // Writes a plain-text smartctl report to the desktop: the scan output, then smartctl
            // -x for each scanned device, with the same line parsing as ReadBySmartctl. It runs
            // synchronously on the UI thread, with up to 30 seconds for the scan and 40 per
            // device, and opens the file when done. A null output is written as a placeholder, and
            // an empty scan leaves only the header and scan section.
            try
            {
                string smartctl = ToolLauncher.Resolve("smartctl.exe");
                if (smartctl == null) { Logger.Warn("未找到 smartctl.exe（应放在程序目录 TOOLS\\ 下）"); return; }
                string report = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    "硬盘完整SMART报告_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");

                var sb = new StringBuilder();
                sb.AppendLine("==============================================================");
                sb.AppendLine("  硬盘完整 SMART 原始报告（smartctl --scan-open + -x）");
                sb.AppendLine("  zalrovel　" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendLine("  主机：" + Environment.MachineName + "　生成工具：新机快速设置工具");
                sb.AppendLine("==============================================================");
                sb.AppendLine();

                string scan = Cmd.RunEx(smartctl, "--scan-open", 30000, Encoding.UTF8, true);
                sb.AppendLine("【设备扫描】");
                sb.AppendLine(scan ?? "（无输出）");
                sb.AppendLine();

                if (!string.IsNullOrEmpty(scan))
                {
                    foreach (var raw in scan.Split(new[] { '\n' }))
                    {
                        string line = raw.Trim();
                        if (!line.StartsWith("/dev/")) continue;
                        var parts = line.Split(new[] { '#' })[0].Trim().Split(
                            new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 0) continue;
                        string dev = parts[0];
                        string dt = "";
                        for (int i = 1; i + 1 < parts.Length; i++) if (parts[i] == "-d") { dt = parts[i + 1]; break; }
                        string args = "-x " + dev + (string.IsNullOrEmpty(dt) ? "" : " -d " + dt);
                        sb.AppendLine("==============================================================");
                        sb.AppendLine("【" + dev + (string.IsNullOrEmpty(dt) ? "" : "  -d " + dt) + "】");
                        sb.AppendLine("==============================================================");
                        Logger.Info("导出 " + dev + " 完整 SMART...");
                        sb.AppendLine(Cmd.RunEx(smartctl, args, 40000, Encoding.UTF8, true) ?? "（读取失败）");
                        sb.AppendLine();
                    }
                }
                File.WriteAllText(report, sb.ToString(), new UTF8Encoding(true));
                Logger.Ok("硬盘完整 SMART 报告已生成：" + report);
                Cmd.OpenUrl(report);
            }
            catch (Exception ex) { Logger.Err("生成完整 SMART 报告失败：" + ex.Message); }
        }

        // ============================================================
        //  电池（保持原口径）
        // ============================================================
        private void ReadBattery()
        {
            // Reads the first instance of each battery WMI class and fills the battery panel; it
            // touches controls, so it must run on the UI thread. Cycle, remaining and runtime
            // start at −1 for "not read". Both capacities at or below zero mean no battery. Any
            // exception also shows the no-battery panel but leaves _batteryText unchanged, so
            // export can still find the placeholder.
            Logger.Info("—— 读取电池信息（WMI）——");
            try
            {
                int design = 0, full = 0, cycle = -1, remaining = -1, runtime = -1;

                foreach (System.Management.ManagementObject m in
                    new System.Management.ManagementObjectSearcher("root\\WMI", "SELECT * FROM BatteryStaticData").Get())
                { design = Convert.ToInt32(m["DesignedCapacity"]); break; }
                foreach (System.Management.ManagementObject m in
                    new System.Management.ManagementObjectSearcher("root\\WMI", "SELECT * FROM BatteryFullChargedCapacity").Get())
                { full = Convert.ToInt32(m["FullChargedCapacity"]); break; }
                foreach (System.Management.ManagementObject m in
                    new System.Management.ManagementObjectSearcher("root\\WMI", "SELECT * FROM BatteryCycleCount").Get())
                { cycle = Convert.ToInt32(m["CycleCount"]); break; }
                foreach (System.Management.ManagementObject m in
                    new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Battery").Get())
                { remaining = Convert.ToInt32(m["EstimatedChargeRemaining"]);
                  runtime = Convert.ToInt32(m["EstimatedRunTime"]); if (runtime == 71582788) runtime = -1; break; }

                // 台式机/无电池
                if (design <= 0 && full <= 0)
                {
                    pnlBattery.Visibility = Visibility.Collapsed;
                    pnlNoBattery.Visibility = Visibility.Visible;
                    _batteryText = "本机为台式电脑，无内置电池";
                    Logger.Warn("本机为台式电脑，无内置电池，已隐藏电池相关指标");
                    return;
                }

                pnlNoBattery.Visibility = Visibility.Collapsed;
                pnlBattery.Visibility = Visibility.Visible;

                // Health is full charge over design. Design 50,000 mWh with full 42,500 gives
                // 85.0% and 15.0% loss, which the log below rates Warn because 85.0 is not above
                // 85. With no design capacity, health is 0 and shown as unreadable.
                double health = design > 0 ? (full * 100.0 / design) : 0;
                var sb = new StringBuilder();
                sb.AppendLine("电池状态数据：");
                sb.AppendLine("　电池设计容量：" + (design > 0 ? design + " mWh" : "不可读"));
                sb.AppendLine("　当前满充容量：" + (full > 0 ? full + " mWh" : "不可读"));
                sb.AppendLine("　电池健康度　：" + (health > 0 ? health.ToString("0.0") + "%（损耗 " + (100 - health).ToString("0.0") + "%）" : "不可读"));
                sb.AppendLine("　剩余电量　　：" + (remaining >= 0 ? remaining + "%" : "不可读"));
                // A runtime of -1 means nothing was read, or the system's on-AC code 71582788.
                // Other values of 0 or below are shown as still being estimated.
                sb.AppendLine("　预估续航　　：" + (runtime > 0 ? runtime + " 分钟" : (runtime == -1 ? "不可读（接通电源时系统不提供）" : "评估中")));
                if (cycle >= 0)
                    sb.AppendLine("　循环次数　　：" + cycle);
                else
                    sb.AppendLine("　循环次数　　：本机型无法读取电池循环次数，请查看 HTML 详细电池报告");
                _batteryText = sb.ToString();
                txtBattery.Text = _batteryText;

                // Log bands: above 85 is Ok, 60 to 85 is Warn, between 0 and 60 is Err, and
                // exactly 0 means unreadable.
                if (health > 85) Logger.Ok("电池健康度 " + health.ToString("0.0") + "%（绿色：良好）");
                else if (health >= 60) Logger.Warn("电池健康度 " + health.ToString("0.0") + "%（黄色：注意损耗）");
                else if (health > 0) Logger.Err("电池健康度 " + health.ToString("0.0") + "%（红色：建议更换电池）");
                else Logger.Warn("电池健康度不可读（厂商 BIOS 限制）");
            }
            catch (Exception ex)
            {
                pnlBattery.Visibility = Visibility.Collapsed;
                pnlNoBattery.Visibility = Visibility.Visible;
                Logger.Warn("电池数据读取失败（可能为台式机或 BIOS 限制）：" + ex.Message);
            }
        }

        /// <summary>
        /// Runs powercfg /batteryreport synchronously on the UI thread with a 300 second timeout,
        /// writing HTML to a timestamped desktop path. A selected combo text starting with "7" or
        /// "30" adds /duration; anything else keeps powercfg's default. Success is judged only by
        /// the file existing afterwards, which also enables the open button.
        /// </summary>
        private void BtnBatteryReport_Click(object sender, RoutedEventArgs e)
        {
            // This relies on the exact no-battery text set in ReadBattery.
            if (_batteryText.StartsWith("本机为台式电脑"))
            {
                Logger.Warn("台式机无内置电池，无法生成电池报告");
                return;
            }
            try
            {
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                _reportPath = Path.Combine(desktop, "电池报告_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".html");
                string args = "/batteryreport /output \"" + _reportPath + "\"";
                var duration = cmbDuration.SelectedItem as ComboBoxItem;
                string dur = duration == null ? "" : Convert.ToString(duration.Content);
                if (dur.StartsWith("7")) args += " /duration 7";
                else if (dur.StartsWith("30")) args += " /duration 30";
                Logger.Info("—— 生成 Windows 官方电池报告（powercfg /batteryreport，时长：" + dur + "）——");
                Cmd.Run("powercfg", args, 300000);
                if (File.Exists(_reportPath))
                {
                    Logger.Ok("电池报告已生成：" + _reportPath);
                    btnOpenReport.IsEnabled = true;
                }
                else
                {
                    Logger.Err("电池报告生成失败，请检查权限");
                }
            }
            catch (Exception ex)
            {
                Logger.Err("电池报告生成失败：" + ex.Message);
            }
        }

        private void BtnOpenReport_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_reportPath) && File.Exists(_reportPath))
                Cmd.OpenUrl(_reportPath);
        }

        private void BtnScreenTest_Click(object sender, RoutedEventArgs e)
        {
            // The test window is shown modeless, so this page stays usable while it is open.
            var win = new ScreenTestWindow();
            win.Show();
            Logger.Info("屏幕坏点检测已开启：空格/点击切换颜色，ESC 退出");
        }

        // ============================================================
        //  网络检测（保持原口径：网卡 / Wi-Fi / 外网连通）
        // ============================================================
        private async void BtnNic_Click(object sender, RoutedEventArgs e)
        {
            // Lists every interface except loopback and tunnel; only connected ones
            // (OperationalStatus Up) get speed, IPv4 addresses, IPv4 gateways and DNS servers. The
            // text replaces _netText, so the export holds only the most recent network action.
            if (_busy) { Logger.Warn("有任务正在执行，请等待完成"); return; }
            _busy = true;
            try
            {
                string text = await Task.Run(() =>
                {
                    Logger.Info("—— 读取网卡信息（含 IP/网关/DNS/MAC）——");
                    var sb = new StringBuilder();
                    sb.AppendLine("【网卡信息】  读取时间：" + DateTime.Now.ToString("HH:mm:ss"));
                    sb.AppendLine();
                    foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        var type = nic.NetworkInterfaceType;
                        if (type == System.Net.NetworkInformation.NetworkInterfaceType.Loopback ||
                            type == System.Net.NetworkInformation.NetworkInterfaceType.Tunnel) continue;
                        bool connected = nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up;
                        string typeText = type == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ? "无线 Wi-Fi"
                            : (type == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ? "有线网卡" : type.ToString());
                        sb.AppendLine((connected ? "🟢" : "⚪") + " [" + typeText + (connected ? "·已连接" : "·未连接") + "] " + nic.Name);
                        sb.AppendLine("　　描述　：" + nic.Description);
                        // The MAC is split into byte pairs. Regex.Split with a capture group
                        // returns the captured pairs between empty strings, and dropping the
                        // empties turns "001A2B3C4D5E" into "00-1A-2B-3C-4D-5E".
                        sb.AppendLine("　　MAC　　：" + string.Join("-", System.Text.RegularExpressions.Regex.Split(nic.GetPhysicalAddress().ToString(), "(.{2})").Where(s => !string.IsNullOrEmpty(s))));
                        if (connected)
                        {
                            // Speed is in bits per second, so 1,000,000,000 shows as "1000 Mbps".
                            sb.AppendLine("　　速率　　：" + (nic.Speed / 1e6).ToString("0.#") + " Mbps");
                            var props = nic.GetIPProperties();
                            foreach (var ip in props.UnicastAddresses)
                            { if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) sb.AppendLine("　　IPv4　　：" + ip.Address + " / 掩码 " + ip.IPv4Mask); }
                            foreach (var gw in props.GatewayAddresses)
                            { if (gw.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) sb.AppendLine("　　网关　　：" + gw.Address); }
                            var dns = props.DnsAddresses;
                            // DNS entries are not filtered by address family, so IPv6 servers are
                            // listed too.
                            if (dns.Count > 0) sb.AppendLine("　　DNS　　：" + string.Join("、", dns));
                            sb.AppendLine();
                        }
                    }
                    return sb.ToString();
                });
                _netText = text;
                txtNetwork.Text = text;
                Logger.Ok("网卡信息读取完成");
            }
            finally { _busy = false; }
        }

        private async void BtnWifi_Click(object sender, RoutedEventArgs e)
        {
            // Keeps only netsh wlan show interfaces lines whose trimmed start matches a label in
            // the list. Apart from SSID and BSSID, the labels and the "not running" test are in
            // Chinese, so the filter depends on localized netsh output. Empty output also yields
            // the no-Wi-Fi message, and the result replaces _netText.
            if (_busy) { Logger.Warn("有任务正在执行，请等待完成"); return; }
            _busy = true;
            try
            {
                string text = await Task.Run(() =>
                {
                    Logger.Info("—— netsh wlan show interfaces 读取 Wi-Fi 详情 ——");
                    string outp = Cmd.Run("netsh", "wlan show interfaces", 30000);
                    if (string.IsNullOrEmpty(outp) || outp.IndexOf("没有运行 WLAN", StringComparison.Ordinal) >= 0)
                        return "本机无 Wi-Fi 网卡或 WLAN 服务未运行。";
                    var sb = new StringBuilder();
                    sb.AppendLine("【Wi-Fi 连接详情】");
                    sb.AppendLine();
                    foreach (var raw in outp.Split(new[] { '\n' }))
                    {
                        string line = raw.TrimEnd('\r');
                        string[] keys = { "SSID", "BSSID", "身份验证", "密码", "无线电类型", "频段", "信道", "信号", "接收速率", "传输速率", "状态" };
                        foreach (var k in keys)
                            if (line.TrimStart().StartsWith(k, StringComparison.Ordinal)) { sb.AppendLine(line); break; }
                    }
                    return sb.ToString();
                });
                _netText = text;
                txtNetwork.Text = text;
                Logger.Ok("Wi-Fi 详情读取完成");
            }
            finally { _busy = false; }
        }

        private async void BtnNet_Click(object sender, RoutedEventArgs e)
        {
            // Disables its own button while TestInternet runs on a worker thread, then writes the
            // summary to both the text box and _netText.
            if (_busy) { Logger.Warn("有任务正在执行，请等待完成"); return; }
            _busy = true;
            btnNet.IsEnabled = false;
            try
            {
                string summary = await Task.Run(() => TestInternet());
                txtNetwork.Text = summary; _netText = summary;
            }
            catch (Exception ex) { Logger.Err("外网连通检测失败：" + ex.Message); }
            finally { _busy = false; btnNet.IsEnabled = true; }
        }

        private string TestInternet()
        {
            // Checks reachability step by step: the first IPv4 gateway of an interface that is up,
            // two public DNS addresses, a domain name, an HTTPS page, then the public IP from one
            // service with a second as fallback. Every step runs regardless of earlier failures,
            // each with its own timeout (2 s per ping, 6 s per HTTP client), and each adds one
            // summary line.
            Logger.Info("—— 外网连通逐级诊断（网关→DNS→域名→网页）——");
            var sb = new StringBuilder();
            sb.AppendLine("【外网连通诊断】  " + DateTime.Now.ToString("HH:mm:ss"));
            sb.AppendLine();

            using (var ping = new System.Net.NetworkInformation.Ping())
            {
                string gateway = null;
                try
                {
                    foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) continue;
                        foreach (var gw in nic.GetIPProperties().GatewayAddresses)
                            if (gw.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) { gateway = gw.Address.ToString(); break; }
                        if (gateway != null) break;
                    }
                }
                catch { }
                long gatewayMs = gateway == null ? -1 : PingMs(ping, gateway);
                sb.AppendLine("① 网关 " + (gateway ?? "未获取到") + "：" + (gatewayMs >= 0 ? "通（" + gatewayMs + " ms）" : "❌ 不通——路由器/光猫或网线问题"));
                Logger.Info(gatewayMs >= 0 ? ("网关连通（" + gatewayMs + " ms）") : "网关不通，请检查路由器/网线");

                long d1 = PingMs(ping, "223.5.5.5");
                long d2 = PingMs(ping, "119.29.29.29");
                sb.AppendLine("② 公网 DNS 223.5.5.5（阿里）：" + (d1 >= 0 ? "通（" + d1 + " ms）" : "❌ 不通"));
                sb.AppendLine("　 公网 DNS 119.29.29.29（腾讯）：" + (d2 >= 0 ? "通（" + d2 + " ms）" : "❌ 不通"));

                // Pinging a host name covers name resolution too: a name that does not resolve
                // throws inside Send, which PingMs turns into −1.
                long host = PingMs(ping, "www.baidu.com");
                sb.AppendLine("③ 域名 www.baidu.com：" + (host >= 0 ? "解析+连通正常（" + host + " ms）" : "❌ 不通——DNS 解析或防火墙问题"));
                if (host >= 0) Logger.Ok("域名解析与外网连通正常（" + host + " ms）");
            }

            try
            {
                using (var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(6) })
                {
                    // A non-success status still prints its code; only an exception or timeout
                    // gives the failed line.
                    var resp = http.GetAsync("https://www.baidu.com").Result;
                    sb.AppendLine("④ 网页访问 https://www.baidu.com：" + (resp.IsSuccessStatusCode
                        ? "正常（HTTP " + (int)resp.StatusCode + "）" : "异常（HTTP " + (int)resp.StatusCode + "）"));
                }
            }
            catch { sb.AppendLine("④ 网页访问 https://www.baidu.com：❌ 失败"); }

            try
            {
                using (var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(6) })
                {
                    // The first service's body is appended as returned, while the fallback's is
                    // trimmed. The error log fires only when both services fail.
                    string ip = http.GetStringAsync("https://api.ipify.org").Result;
                    sb.AppendLine("⑤ 公网出口 IP：" + ip);
                    Logger.Ok("外网畅通，公网 IP：" + ip);
                }
            }
            catch
            {
                try
                {
                    using (var http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(6) })
                    {
                        string ip = http.GetStringAsync("http://members.3322.org/dyndns/getip").Result.Trim();
                        sb.AppendLine("⑤ 公网出口 IP：" + ip);
                        Logger.Ok("外网畅通，公网 IP：" + ip);
                    }
                }
                catch { sb.AppendLine("⑤ 公网出口 IP：❌ 获取失败（可能无外网）"); Logger.Err("外网不通：DNS/网页/公网 IP 均失败"); }
            }

            return sb.ToString();
        }

        private static long PingMs(System.Net.NetworkInformation.Ping ping, string host)
        {
            // Returns the round-trip time for a successful reply within 2 seconds, and −1
            // otherwise, including on exceptions. A successful reply of 0 ms still counts as
            // reachable, since callers test for >= 0.
            try
            {
                var r = ping.Send(host, 2000);
                if (r.Status == System.Net.NetworkInformation.IPStatus.Success) return r.RoundtripTime;
                return -1;
            }
            catch { return -1; }
        }

        private void BtnNetTools_Click(object sender, RoutedEventArgs e)
        {
            // Opens the network connections control panel through the shell; a .cpl file is not an
            // executable, so it is started with UseShellExecute.
            try
            {
                Process.Start(new ProcessStartInfo("ncpa.cpl") { UseShellExecute = true });
                Logger.Info("已打开网络连接面板（ncpa.cpl）：可在此禁用/启用网卡、设置静态 IP");
            }
            catch (Exception ex) { Logger.Err("打开网络连接面板失败：" + ex.Message); }
        }

        private void BtnExportReport_Click(object sender, RoutedEventArgs e)
        {
            // Assembles the export from the cached texts. A battery section still at its
            // placeholder triggers ReadBattery first. A disk section at its placeholder aborts
            // with a warning, while hardware and network sections are written whatever they hold.
            // The file goes to the desktop with a timestamped name and a UTF-8 BOM.
            try
            {
                if (_batteryText.StartsWith("（尚未")) ReadBattery();
                if (_diskText.StartsWith("（尚未")) { Logger.Warn("请先点击【检测全部硬盘健康（固态/机械）】再导出报告"); return; }

                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string report = Path.Combine(desktop, "验机报告_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
                var sb = new StringBuilder();
                sb.AppendLine("==============================================");
                sb.AppendLine("　新机验机报告　-　zalrovel");
                sb.AppendLine("　生成时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendLine("　主机名：" + Environment.MachineName);
                sb.AppendLine("==============================================");
                sb.AppendLine();
                sb.AppendLine("【硬件基础信息】");
                sb.AppendLine(_hwText);
                sb.AppendLine("【硬盘健康检测】");
                sb.AppendLine(_diskText);
                sb.AppendLine("【电池健康数据】");
                sb.AppendLine(_batteryText);
                sb.AppendLine("【网络检测（网卡 / Wi-Fi / 外网连通）】");
                sb.AppendLine(_netText);
                sb.AppendLine();
                sb.AppendLine("⚠️ 免责声明：硬盘、电池检测结果仅供参考，不作为售后凭证，不能作为硬件质保依据。");
                File.WriteAllText(report, sb.ToString(), new UTF8Encoding(true));
                Logger.Ok("验机报告已导出：" + report);
            }
            catch (Exception ex)
            {
                Logger.Err("导出验机报告失败：" + ex.Message);
            }
        }
    }
}

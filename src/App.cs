/*
 * Boots the WPF app. It installs crash handlers that append to crash_log.txt next to the
 * executable, records a startup line, reads the command-line switches, then passes through a fixed
 * set of gates before building MainWindow: password dialog, administrator check, then disclaimer
 * dialog. Any gate that is declined or fails calls Shutdown and returns, so MainWindow is never
 * created. The three static switches are set once here and read later by MainWindow to run its
 * automated modes. When any switch is on, both dialogs are skipped, but the administrator check
 * still runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows;
using Ncst.Views;

namespace Ncst
{
    /// <summary>
    /// 应用程序入口。
    /// - --autotest   自动测试模式：跳过所有弹窗，依次切换所有板块后自动退出
    /// - --disktest   自动硬盘检测：跑一次只读检测（供外部验证）
    /// - --uiopt      UI优化验证：打开优化中心后自动退出（供外部UI校验）
    /// </summary>
    public partial class App : Application
    {
        public static bool AutoTest { get; private set; }
        public static bool DiskTest { get; private set; } // --disktest：自动跑检测
        public static bool UiOpt { get; private set; }    // --uiopt：UI 优化区校验

        protected override void OnStartup(StartupEventArgs e)
        {
            // 全局未处理异常捕获（WPF 线程）：弹出中文提示 + 写崩溃日志到 exe 同目录
            this.DispatcherUnhandledException += (s, args) =>
            {
                // The log is written before the message box, so the details are kept even if
                // showing the box fails.
                WriteCrashLog(args.Exception);
                MessageBox.Show(
                    "程序遇到错误：\n\n" + args.Exception.Message + "\n\n" +
                    "详细日志已保存到程序目录 crash_log.txt",
                    "新机快速设置工具", MessageBoxButton.OK, MessageBoxImage.Error);
                args.Handled = true;   // 防止进程直接崩溃
            };
            // 全局未处理异常捕获（非 UI 线程，如后台任务）：仅写日志，保证崩溃时仍有 crash_log
            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
                WriteCrashLog(args.ExceptionObject as Exception);
            try
            {
                // Each run gets a banner line so its crash entries can be told apart from earlier
                // runs. Write failures are swallowed so logging can never stop startup.
                File.AppendAllText(CrashLogPath,
                    "==== 启动 " + DateTime.Now.ToString() + " | .NET " + Environment.Version + " | " +
                    Environment.OSVersion + " | 管理员=" + IsRunAsAdmin() + " ====\r\n");
            }
            catch { }

            base.OnStartup(e);
            // Only the first argument is compared here, while the other two switches match at any
            // position. Example: "--disktest --autotest" gives AutoTest false and DiskTest true.
            AutoTest = e.Args.Length > 0 && e.Args[0] == "--autotest";
            DiskTest = e.Args.Length > 0 && Array.Exists(e.Args, a => a == "--disktest");
            UiOpt = e.Args.Length > 0 && Array.Exists(e.Args, a => a == "--uiopt");
            bool skipWindows = AutoTest || DiskTest || UiOpt;   // 自动化验证模式跳过所有弹窗

            try
            {
                // ① 动态密码门禁（最高层）：未输入正确的动态密码则不进入主界面
                if (!skipWindows)
                {
                    // ShowDialog returns true only when the dialog sets DialogResult to true.
                    // Closing it any other way returns false or null, and both end the app.
                    var lic = new LicenseWindow();
                    if (lic.ShowDialog() != true) { Shutdown(); return; }
                }

                // ② 确保以管理员权限运行
                if (!IsRunAsAdmin())
                {
                    MessageBoxResult r = MessageBox.Show(
                        "本工具需要管理员权限才能修改系统设置。\n\n" +
                        "是否以管理员身份重新启动？",
                        "需要管理员权限", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    if (r == MessageBoxResult.OK)
                    {
                        try
                        {
                            // If ProcessPath is null, the path falls back to the base directory
                            // joined with the domain's friendly name.
                            string exe = Core.PlatformCompat.ProcessPath ?? AppContext.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;
                            ProcessStartInfo psi = new ProcessStartInfo();
                            psi.FileName = exe;
                            psi.UseShellExecute = true;
                            psi.Verb = "runas"; // 触发 UAC
                            // The elevated copy is a separate process, and the Process handle is
                            // released at once. This instance does not wait for it.
                            using (Process.Start(psi)) { }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("以管理员身份重启失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    // Reached whether the relaunch succeeded, failed, or was cancelled, so a
                    // non-elevated instance never goes on.
                    Shutdown();
                    return;
                }

                // 用户协议/免责弹窗（自动化验证模式时跳过）
                if (!skipWindows)
                {
                    var disclaimer = new DisclaimerWindow();
                    if (disclaimer.ShowDialog() != true) { Shutdown(); return; }
                }

                var window = new MainWindow();
                MainWindow = window;
                // Only after every dialog has closed does closing the main window become the exit
                // trigger.
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                window.Show();
            }
            catch (Exception ex)
            {
                // Covers exceptions thrown while building the dialogs or MainWindow, which the
                // dispatcher handler above would not see during OnStartup.
                WriteCrashLog(ex);
                MessageBox.Show("启动失败：\n\n" + ex.Message + "\n\n详细日志已保存到程序目录 crash_log.txt",
                    "新机快速设置工具", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
            }
        }

        /// <summary>
        /// If combining the path fails, the bare file name is used, which resolves against the
        /// current directory.
        /// </summary>
        private static string CrashLogPath
        {
            get
            {
                try { return Path.Combine(AppContext.BaseDirectory, "crash_log.txt"); }
                catch { return "crash_log.txt"; }
            }
        }

        /// <summary>
        /// ex can be null when the non-UI handler receives a non-Exception object. In that case
        /// only the timestamp is written.
        /// </summary>
        private static void WriteCrashLog(Exception ex)
        {
            try
            {
                File.AppendAllText(CrashLogPath, "[" + DateTime.Now + "] " + ex?.ToString() + "\r\n\r\n");
            }
            catch { }
        }

        /// <summary>
        /// Any failure while querying the identity reports not-admin, which leads to the elevation
        /// prompt in OnStartup.
        /// </summary>
        private static bool IsRunAsAdmin() // 检测是否管理员
        {
            try
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal wp = new WindowsPrincipal(id);
                return wp.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch { return false; }
        }
    }
}

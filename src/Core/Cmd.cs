using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ncst.Core
{
    /// <summary>
    /// 外部命令执行（隐藏窗口、不走外壳、重定向输出）。
    ///   · Run / RunPowerShell：输出逐行写 Logger 并返回；启动失败或超时抛异常
    ///   · RunEx：指定输出编码，不写输出日志；启动失败或超时返回 null
    ///   · OpenUrl：用外壳打开网址或报告文件
    /// </summary>
    public static class Cmd
    {
        /// <summary>
        /// Long enough for winget install and the other slow items of a batch.
        /// </summary>
        private const int DefaultTimeoutMs = 1800000;

        /// <summary>
        /// netsh, ipconfig and manage-bde print in the console's OEM code page; sfc.exe writes UTF-16LE.
        /// </summary>
        private static readonly Encoding OemEncoding = GetOemEncoding();

        private static Encoding GetOemEncoding()
        {
            PlatformCompat.RegisterCodePages();
            return Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
        }

        public static string Run(string file, string args, int timeoutMs = DefaultTimeoutMs)
        {
            return RunLogged(file, args, file + " " + args, timeoutMs);
        }

        public static string RunPowerShell(string script, int timeoutMs = DefaultTimeoutMs)
        {
            // -EncodedCommand takes the script as Base64 of UTF-16LE, so quotes, $, | and ' reach
            // PowerShell untouched by command-line quoting.
            string encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
            return RunLogged("powershell.exe", "-NoProfile -NonInteractive -EncodedCommand " + encoded,
                "powershell " + script, timeoutMs);
        }

        public static string RunEx(string file, string args, int timeoutMs, Encoding outputEncoding, bool includeStdErr)
        {
            try { return Execute(file, args, timeoutMs, outputEncoding, includeStdErr); }
            catch { return null; }
        }

        public static void OpenUrl(string urlOrPath)
        {
            try { using (Process.Start(new ProcessStartInfo(urlOrPath) { UseShellExecute = true })) { } }
            catch (Exception ex) { Logger.Err("打开 " + urlOrPath + " 失败：" + ex.Message); }
        }

        private static string RunLogged(string file, string args, string shown, int timeoutMs)
        {
            Logger.Info("执行：" + shown);
            bool isSfc = string.Equals(Path.GetFileName(file), "sfc.exe", StringComparison.OrdinalIgnoreCase);
            string output = Execute(file, args, timeoutMs, isSfc ? Encoding.Unicode : OemEncoding, true);
            foreach (string line in output.Split('\n'))
                if (line.Trim().Length > 0) Logger.Info("  " + line.TrimEnd('\r'));
            return output;
        }

        private static string Execute(string file, string args, int timeoutMs, Encoding encoding, bool includeStdErr)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = encoding,
                StandardErrorEncoding = encoding
            };
            using (var p = Process.Start(psi))
            {
                // Both streams are read at once so that neither pipe can fill up and stall the
                // program.
                var stdout = p.StandardOutput.ReadToEndAsync();
                var stderr = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMs))
                {
                    try { p.Kill(); } catch { }
                    throw new TimeoutException(file + " 超时（" + timeoutMs / 1000 + " 秒）已终止");
                }
                return includeStdErr ? stdout.Result + stderr.Result : stdout.Result;
            }
        }
    }
}

using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace Ncst.Core
{
    /// <summary>
    /// net48/.NET 7 的兼容工具：
    ///   · 进程路径 / zip 解压 / 代码页注册
    /// </summary>
    internal static class PlatformCompat
    {
        // ----------------------------------------------------------------
        // 进程路径（自安装 / CDI 重启要用）
        //   优先取入口程序集的 Location；取不到再用当前进程主模块的路径。
        // ----------------------------------------------------------------
        public static string ProcessPath
        {
            // Tries the entry assembly first and falls back to the main module of the current
            // process; returns null if both throw.
            get
            {
                try
                {
                    var entry = Assembly.GetEntryAssembly();
                    // Location can be empty when the assembly was loaded from bytes, so an empty
                    // string is treated as not found. On modern .NET it is the .dll beside the
                    // launcher exe, so the main module is used instead.
                    if (entry != null && !string.IsNullOrEmpty(entry.Location) && !entry.Location.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) return entry.Location;
                }
                catch { }
                try { return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName; }
                catch { return null; }
            }
        }

        // ----------------------------------------------------------------
        // zip 解压（逐项解出，已存在的文件覆盖）。
        // 封装一下是为了让各项目的调用点统一。
        // ----------------------------------------------------------------
        public static void ExtractZipOverwrite(string zipPath, string dir)
        {
            // Extracts entry by entry and overwrites files already on disk, which
            // ExtractToDirectory on this framework would refuse to do.
            using (var fs = File.OpenRead(zipPath))
            using (var arc = new ZipArchive(fs, ZipArchiveMode.Read))
            {
                string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (var entry in arc.Entries)
                {
                    // Directory entries have an empty Name; their folders get created only when a
                    // file below them is written, so an empty directory in the archive is never
                    // created.
                    if (string.IsNullOrEmpty(entry.Name)) continue; // 目录（含顶层目录项）只靠子文件隐式创建
                    // Zip names always use '/', so they are converted before combining. An entry
                    // that would land outside dir ("..\" segments, absolute names) stops the
                    // extraction with an IOException.
                    var target = Path.GetFullPath(Path.Combine(dir, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("压缩包条目越出目标目录：" + entry.FullName);
                    string parent = Path.GetDirectoryName(target);
                    if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
                    entry.ExtractToFile(target, true);
                }
            }
        }

        // ----------------------------------------------------------------
        // 代码页编码注册：反射查找 CodePagesEncodingProvider，
        //   找不到（或出错）就静默跳过
        // ----------------------------------------------------------------
        public static void RegisterCodePages()
        {
            // Any failure (assembly absent, property missing, cast failing) is swallowed, so
            // callers must not rely on legacy code pages being available.
            try
            {
                // Looked up by name so the build does not need a hard reference to
                // System.Text.Encoding.CodePages.
                var t = Type.GetType("System.Text.CodePagesEncodingProvider, System.Text.Encoding.CodePages", throwOnError: false);
                if (t == null) return;
                var inst = t.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                if (inst == null) return;
                var provider = (EncodingProvider)inst.GetValue(null, null);
                if (provider != null) Encoding.RegisterProvider(provider);
            }
            catch { }
        }
    }
}

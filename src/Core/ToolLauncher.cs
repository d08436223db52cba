/*
 * Finds an external helper executable and starts it. Resolve checks a remembered HKCU path, the
 * program's TOOLS subdirectory, the program directory and a cache under LocalApplicationData, in
 * that order. Failing those, it extracts an embedded resource into that cache; one tool name is
 * instead unpacked from an embedded zip. Tools listed in NeedResDir also need a sibling resource
 * directory, which EnsureResDir fills from embedded resources. Launch calls Resolve, and when
 * nothing is found it lets the user pick the file and saves that path, so the next Resolve tries
 * it first.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Ncst.Core
{
    /// <summary>
    /// 外部工具（硬盘哨兵 / 硬件诊断）的定位与启动。
    /// 优先级：①HKCU 记忆的路径 / 程序目录下 TOOLS 子目录 / 程序目录 / %LocalAppData% 缓存
    /// ②内嵌资源释放到 %LocalAppData% 缓存 ③让用户挑选（并记住）。
    /// HDSentinel.exe 以 zip 内嵌；DiskInfo64.exe 需同级 CdiResource 资源目录。
    /// 解压逻辑在 <see cref="PlatformCompat"/>（ExtractZipOverwrite）。
    /// </summary>
    public static class ToolLauncher
    {
        /// <summary>
        /// Value names under this key are the tool file names, and each value holds the full path
        /// the user picked in Launch.
        /// </summary>
        private const string SavedKey = @"Software\Ncst\ExternalTools"; // HKCU 下，值名=文件名
        private const string ResDirName = "CdiResource"; // DiskInfo64.exe 的硬盘检测资源目录（固定名）
        /// <summary>
        /// Computed once when the type is initialised. It is the shared cache for single-file
        /// extracts and for the zipped tool's folder.
        /// </summary>
        private static readonly string ExtractDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ncst", "Tools");
        private static readonly string[] NeedResDir = { "DiskInfo64.exe" }; // 需要同级 CdiResource 的工具

        // 解析工具路径；失败返回 null
        public static string Resolve(string fileName)
        {
            // Case-insensitive match; this tool bypasses the candidate list and the saved registry
            // path entirely.
            if (fileName.Equals("HDSentinel.exe", StringComparison.OrdinalIgnoreCase))
                return ResolveZippedTool(); // HDSentinel 内嵌为 zip，特殊处理

            // Array.IndexOf uses ordinal string equality, so the name must match NeedResDir
            // exactly, including case.
            bool needRes = Array.IndexOf(NeedResDir, fileName) >= 0;

            // ① HKCU 记忆
            string saved = Convert.ToString(Reg.Get(Registry.CurrentUser, SavedKey, fileName));

            string baseDir = AppContext.BaseDirectory;
            // When there is no registry entry, Convert.ToString turns the null into an empty
            // string, which the IsNullOrEmpty check below skips.
            string[] candidates = {
                saved,
                Path.Combine(baseDir, "TOOLS", fileName),
                Path.Combine(baseDir, fileName),
                Path.Combine(ExtractDir, fileName)
            };

            foreach (string c in candidates)
            {
                if (string.IsNullOrEmpty(c) || !File.Exists(c)) continue;
                // A candidate that needs the resource directory is accepted only if that directory
                // already exists beside it. EnsureResDir then just adds a missing ini file.
                if (needRes && !Directory.Exists(Path.Combine(Path.GetDirectoryName(c), ResDirName)))
                    continue; // DiskInfo64.exe 必须有同级资源目录，否则识别不到磁盘
                if (needRes) EnsureResDir(Path.GetDirectoryName(c));
                return c;
            }

            // ② 内嵌资源释放到 %LocalAppData% 缓存
            string extracted = TryExtractEmbedded(fileName);
            // A cached copy skipped above for lacking its resource directory is returned again
            // here, and EnsureResDir then creates the directory beside it.
            if (extracted != null && needRes) EnsureResDir(Path.GetDirectoryName(extracted));
            return extracted;
        }

        /// <summary>
        /// Copies the resource named Ncst.Tools. plus fileName into ExtractDir. Returns null if
        /// there is no such resource or on any error.
        /// </summary>
        private static string TryExtractEmbedded(string fileName)
        {
            try
            {
                string resName = "Ncst.Tools." + fileName;
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                byte[] data;
                using (Stream s = asm.GetManifestResourceStream(resName))
                {
                    if (s == null) return null;
                    data = new byte[s.Length];
                    // The whole stream is read in one call; if it returns fewer bytes than the
                    // stream length, the method returns null and writes nothing.
                    if (s.Read(data, 0, data.Length) != data.Length) return null;
                }
                Directory.CreateDirectory(ExtractDir);
                string dest = Path.Combine(ExtractDir, fileName);
                // An existing file of the same length is reused without rewriting; only the length
                // is compared, not the contents.
                if (File.Exists(dest) && new FileInfo(dest).Length == data.Length)
                    return dest;
                File.WriteAllBytes(dest, data);
                Logger.Ok("已从内嵌资源释放工具：" + dest);
                return dest;
            }
            catch (Exception ex)
            {
                Logger.Err("释放内嵌工具失败：" + fileName + " - " + ex.Message);
                return null;
            }
        }

        // HDSentinel：内嵌为 zip，释放整个 DIR 到 %LocalAppData%\Ncst\Tools\HDSentinel，返回 exe 路径
        private static string ResolveZippedTool()
        {
            try
            {
                string dir = Path.Combine(ExtractDir, "HDSentinel");
                string exe = Path.Combine(dir, "HDSentinel.exe");
                // Returns the cached exe without opening the embedded zip, so the zip is unpacked
                // only when the exe is absent.
                if (File.Exists(exe)) return exe;

                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                using (Stream s = asm.GetManifestResourceStream("Ncst.Tools.HDSentinel.zip"))
                {
                    if (s == null) return null;
                    Directory.CreateDirectory(dir);
                    // The resource is first written to a zip file on disk because
                    // ExtractZipOverwrite takes a file path.
                    string zipPath = Path.Combine(dir, "HDSentinel.zip");
                    using (FileStream fs = File.Create(zipPath))
                        s.CopyTo(fs);
                    PlatformCompat.ExtractZipOverwrite(zipPath, dir);
                    // A failed delete is ignored and does not change the result.
                    try { File.Delete(zipPath); } catch { }
                }
                // Checked after extraction because the zip's own entry paths decide where the exe
                // lands.
                if (!File.Exists(exe)) return null;
                Logger.Ok("已从内嵌资源释放硬盘哨兵：" + dir);
                return exe;
            }
            catch (Exception ex)
            {
                Logger.Err("释放硬盘哨兵失败：" + ex.Message);
                return null;
            }
        }

        // 确保 dir 下有同级 CdiResource（从内嵌 zip 释放）及 DiskInfo.ini
        private static void EnsureResDir(string dir)
        {
            try
            {
                if (string.IsNullOrEmpty(dir)) return;
                string resDir = Path.Combine(dir, ResDirName);
                // The archive is unpacked only when the resource directory is missing. Its entries
                // are placed relative to dir according to their own paths.
                if (!Directory.Exists(resDir))
                {
                    var asm = System.Reflection.Assembly.GetExecutingAssembly();
                    using (Stream s = asm.GetManifestResourceStream("Ncst.Tools.CdiResource.zip"))
                    {
                        if (s == null) return;
                        Directory.CreateDirectory(dir);
                        string zipPath = Path.Combine(dir, "CdiResource.zip");
                        using (FileStream fs = File.Create(zipPath))
                            s.CopyTo(fs);
                        PlatformCompat.ExtractZipOverwrite(zipPath, dir);
                        try { File.Delete(zipPath); } catch { }
                        Logger.Ok("已从内嵌资源释放硬盘检测资源目录：" + resDir);
                    }
                }

                string ini = Path.Combine(dir, "DiskInfo.ini");
                // The ini is copied only if it is absent, so an existing one is kept. A missing
                // ini resource is skipped silently.
                if (!File.Exists(ini))
                {
                    var asm = System.Reflection.Assembly.GetExecutingAssembly();
                    using (Stream s = asm.GetManifestResourceStream("Ncst.Tools.DiskInfo.ini"))
                    {
                        if (s != null)
                            using (FileStream fs = File.Create(ini))
                                s.CopyTo(fs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged but not thrown, so Resolve still returns the path it found.
                Logger.Err("释放硬盘检测资源目录失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Starts the resolved tool. If Resolve returns null, it asks the user for the file and, on
        /// confirmation, saves and starts it.
        /// </summary>
        public static void Launch(string fileName, string title)
        {
            string path = Resolve(fileName);
            if (path != null)
            {
                Start(path, title);
                return;
            }

            // 找不到：让用户选，并记住
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "选择 " + title + " 程序（" + fileName + "）";
            // The filter has the form label|pattern, with the bare file name as the pattern. For
            // example, title Tool and fileName a.exe list only files named a.exe.
            dlg.Filter = title + "|" + fileName;
            // ShowDialog returns bool?, so comparing with true treats both null and false as
            // cancel, and nothing is saved then.
            if (dlg.ShowDialog() == true)
            {
                // Saved before starting, so the choice is remembered even if the start fails.
                Reg.Set(Registry.CurrentUser, SavedKey, fileName, dlg.FileName, RegistryValueKind.String);
                Start(dlg.FileName, title);
            }
        }

        private static void Start(string path, string title)
        {
            try
            {
                // UseShellExecute hands the file to the shell to start. Start failures are logged,
                // not thrown.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                Logger.Ok("已启动" + title + "：" + path);
            }
            catch (Exception ex)
            {
                Logger.Err("启动" + title + "失败：" + ex.Message);
            }
        }
    }
}

/*
 * Moves the user's Downloads, Documents, Pictures, Music and Videos folders onto another drive, or
 * puts them back under the user profile. NonSystemFixedDrives offers candidate drives, with the
 * most free space first. RedirectAll and RestoreDefaults walk the Folders table and create each
 * target directory. Each then tries SHSetKnownFolderPath and falls back to writing the folder's
 * value under User Shell Folders in HKCU. Both return how many folders succeeded and log each one,
 * so a failing folder does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Ncst.Core
{
    /// <summary>
    /// 系统文件夹重定向到大容量盘（下载/文档/图片/音乐/视频）。
    /// 优先走官方 SHSetKnownFolderPath；失败回退 User Shell Folders 写注册表。
    /// </summary>
    public static class ShellFolder
    {
        /// <summary>
        /// One row of the folder table. Id goes to SHSetKnownFolderPath and RegName is the value
        /// name for the registry fallback. Sub is the directory made under a redirect root, and
        /// DefSub is the one made under the user profile.
        /// </summary>
        private class FolderDef
        {
            public readonly Guid Id;
            public readonly string CN;       // 中文名（日志用）
            public readonly string Sub;      // 目标子目录名
            public readonly string RegName;  // User Shell Folders 下的值名
            public readonly string DefSub;   // 默认子目录名（相对用户目录）

            /// <summary>
            /// new Guid throws on a malformed id string, which would make the static Folders table
            /// fail to initialise.
            /// </summary>
            public FolderDef(string id, string cn, string sub, string regName, string defSub)
            {
                Id = new Guid(id);
                CN = cn;
                Sub = sub;
                RegName = regName;
                DefSub = defSub;
            }
        }

        // 顺序：下载 / 文档 / 图片 / 音乐 / 视频
        private static readonly FolderDef[] Folders = new FolderDef[]
        {
            new FolderDef("374DE290-123F-4565-9164-39C4925E467B", "下载", "下载", "{374DE290-123F-4565-9164-39C4925E467B}", "Downloads"),
            new FolderDef("FDD39AD0-238F-46AF-ADB4-6C85480369C7", "文档", "文档", "Personal", "Documents"),
            new FolderDef("33E28130-4E1E-4676-835A-98395C3BC3BB", "图片", "图片", "My Pictures", "Pictures"),
            new FolderDef("4BD8D571-6D19-48D3-BE97-422220080E43", "音乐", "音乐", "My Music", "Music"),
            new FolderDef("18989B1D-99B5-455B-841C-AB7C74E4DDFC", "视频", "视频", "My Video", "Videos")
        };

        private const string UserShellFolders = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";

        /// <summary>
        /// Returns an HRESULT; flags 0 and a null token make it act on the current user.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHSetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, string pszPath);

        // ==============================================================
        // 非系统固定盘（按可用空间降序）
        // ==============================================================
        public static List<DriveInfo> NonSystemFixedDrives()
        {
            var list = new List<DriveInfo>();
            // Fallback system root, used if the system directory cannot be resolved. Roots are
            // compared case-insensitively in the D:\ form.
            string sysRoot = "C:\\";
            try { sysRoot = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\"; } catch { }

            try
            {
                foreach (var d in DriveInfo.GetDrives())
                {
                    // Each drive is tested inside its own try, so a drive that throws on IsReady
                    // or TotalSize is skipped rather than ending the scan.
                    try
                    {
                        if (d.DriveType != DriveType.Fixed) continue;
                        if (!d.IsReady) continue;
                        if (d.TotalSize <= 0) continue; // 恢复/EFI 分区 TotalSize=0
                        // RootDirectory.FullName has the same D:\ form as GetPathRoot, so this
                        // check drops the drive that holds the system directory.
                        if (string.Equals(d.RootDirectory.FullName, sysRoot, StringComparison.OrdinalIgnoreCase)) continue;
                        list.Add(d);
                    }
                    catch { }
                }
            }
            catch { }

            // Sorts by free space, largest first. A drive whose free space cannot be read counts
            // as 0 and moves toward the end.
            list.Sort(delegate (DriveInfo a, DriveInfo b)
            {
                long av = 0, bv = 0;
                try { av = a.AvailableFreeSpace; } catch { }
                try { bv = b.AvailableFreeSpace; } catch { }
                return bv.CompareTo(av); // 降序
            });
            return list;
        }

        // ==============================================================
        // 重定向到 targetRoot——返回成功数
        // ==============================================================
        public static int RedirectAll(string targetRoot)
        {
            if (string.IsNullOrWhiteSpace(targetRoot)) return 0;
            // A trailing backslash makes the value comparable with Path.GetPathRoot output. For
            // example, D: becomes D:\, which equals the root of D:\Docs.
            if (!targetRoot.EndsWith("\\")) targetRoot += "\\";

            int n = 0;
            foreach (var f in Folders)
            {
                try
                {
                    // 若该文件夹已经在目标盘上（再次运行等），保持不变
                    string current = GetCurrentPath(f);
                    string curRoot = null;
                    try { if (!string.IsNullOrEmpty(current)) curRoot = Path.GetPathRoot(current); } catch { }
                    // Only the drive root is compared, so a folder that is already anywhere on the
                    // target drive counts as a success and is left where it is.
                    if (!string.IsNullOrEmpty(curRoot) && string.Equals(curRoot, targetRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Info("「" + f.CN + "」新内容已在 " + current + "（目标盘内），保持不变");
                        n++;
                        continue;
                    }

                    // Each folder gets its own subdirectory of targetRoot, named by its Sub field.
                    string target = Path.Combine(targetRoot, f.Sub);
                    Directory.CreateDirectory(target);

                    // 优先走 SHSetKnownFolderPath（会通知外壳，效果即时）
                    if (!SetKnownFolder(f.Id, target))
                    {
                        // 回退：直接写注册表
                        Reg.Set(Registry.CurrentUser, UserShellFolders, f.RegName, target, RegistryValueKind.ExpandString);
                    }
                    // Reached after either path, because Reg.Set logs its own failure instead of
                    // throwing.
                    Logger.Ok("「" + f.CN + "」新内容保存位置 → " + target);
                    n++;
                }
                catch (Exception ex)
                {
                    // A failure is logged and not counted, and the loop carries on with the next
                    // folder.
                    Logger.Err("「" + f.CN + "」重定向失败：" + ex.Message);
                }
            }
            return n;
        }

        /// <summary>
        /// Reads the folder's User Shell Folders value and expands environment variables such as
        /// %USERPROFILE%. Returns null when the value is missing, empty or unreadable.
        /// </summary>
        private static string GetCurrentPath(FolderDef f)
        {
            try
            {
                object o = Reg.Get(Registry.CurrentUser, UserShellFolders, f.RegName);
                string raw = Convert.ToString(o);
                if (string.IsNullOrEmpty(raw)) return null;
                return Environment.ExpandEnvironmentVariables(raw);
            }
            catch { return null; }
        }

        // ==============================================================
        // 还原到各自默认位置 %USERPROFILE%（并尝试建目录）——返回成功数
        // ==============================================================
        public static int RestoreDefaults()
        {
            string profile = "";
            try { profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); } catch { }
            // Fallback profile, used only when the user profile path cannot be obtained.
            if (string.IsNullOrEmpty(profile)) profile = "C:\\Users\\Public";

            int n = 0;
            foreach (var f in Folders)
            {
                try
                {
                    string target = Path.Combine(profile, f.DefSub);
                    // A directory that cannot be created does not stop the restore.
                    try { Directory.CreateDirectory(target); } catch { }

                    if (!SetKnownFolder(f.Id, target))
                    {
                        // The registry fallback stores the unexpanded %USERPROFILE% form, not the
                        // resolved profile path that is logged below.
                        Reg.Set(Registry.CurrentUser, UserShellFolders, f.RegName,
                                "%USERPROFILE%\\" + f.DefSub, RegistryValueKind.ExpandString);
                    }
                    Logger.Ok("「" + f.CN + "」已还原默认位置：" + target);
                    // Counted whenever no exception escapes, whichever of the two paths was taken.
                    n++;
                }
                catch (Exception ex)
                {
                    Logger.Err("「" + f.CN + "」还原失败：" + ex.Message);
                }
            }
            return n;
        }

        private static bool SetKnownFolder(Guid id, string path)
        {
            try
            {
                // Only an HRESULT of 0 (S_OK) counts as success. Any other code, or an exception
                // such as a missing entry point, returns false and triggers the registry fallback.
                int hr = SHSetKnownFolderPath(ref id, 0, IntPtr.Zero, path);
                return hr == 0;
            }
            catch { return false; }
        }
    }
}

/*
 * Wraps registry writes, deletes and reads under a given root key so that errors are caught
 * instead of thrown. Set, DeleteKey and DeleteValue report each outcome through Logger.Ok or
 * Logger.Err, and name the root with RootName. Get returns null on any problem and logs nothing.
 */
using System;
using Microsoft.Win32;

namespace Ncst.Core
{
    /// <summary>
    /// 注册表工具（封装 CreateSubKey + 写注册表 + 日志）。
    /// 相比旧 Microsoft.Win32.Registry.SetValue 的好处：
    ///   · 每次写入/删除写 Logger，排查「装了却不生效」一眼看出哪条没落地
    /// </summary>
    public static class Reg
    {
        /// <summary>
        /// Creates the subkey path if it is absent. An int value is logged as eight hex digits, so
        /// 255 becomes 0x000000FF; any other value is logged via Convert.ToString.
        /// </summary>
        public static void Set(RegistryKey root, string path, string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (var key = root.CreateSubKey(path, true))
                {
                    key.SetValue(name, value, kind);
                }
                string valStr = value is int ? "0x" + ((int)value).ToString("X8") : Convert.ToString(value);
                Logger.Ok("注册表写入 " + RootName(root) + "\\" + path + "  [" + name + "] = " + valStr);
            }
            catch (Exception ex)
            {
                Logger.Err("注册表写入失败 " + RootName(root) + "\\" + path + " [" + name + "]：" + ex.Message);
            }
        }

        /// <summary>
        /// Passing false to DeleteSubKeyTree means a missing key raises nothing, so that case is
        /// logged as a successful delete.
        /// </summary>
        public static void DeleteKey(RegistryKey root, string path)
        {
            try
            {
                root.DeleteSubKeyTree(path, false);
                Logger.Ok("注册表删除 " + RootName(root) + "\\" + path);
            }
            catch (Exception ex) { Logger.Err("注册表删除失败 " + RootName(root) + "\\" + path + "：" + ex.Message); }
        }

        /// <summary>
        /// If the key cannot be opened nothing is deleted, yet success is still logged. A missing
        /// value is also ignored without error.
        /// </summary>
        public static void DeleteValue(RegistryKey root, string path, string name)
        {
            try
            {
                using (var key = root.OpenSubKey(path, true))
                {
                    if (key != null) key.DeleteValue(name, false);
                }
                Logger.Ok("注册表删除值 " + RootName(root) + "\\" + path + "  [" + name + "]");
            }
            catch (Exception ex)
            {
                Logger.Err("注册表删除值失败 " + RootName(root) + "\\" + path + " [" + name + "]：" + ex.Message);
            }
        }

        /// <summary>
        /// Returns null when the key is missing, when the value is absent or when opening throws,
        /// so callers cannot tell these cases apart.
        /// </summary>
        public static object Get(RegistryKey root, string path, string name)
        {
            try
            {
                using (var key = root.OpenSubKey(path, false))
                {
                    return key == null ? null : key.GetValue(name);
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Matches the three common roots by reference to get short labels. Any other key falls
        /// back to its full Name, e.g. HKEY_USERS.
        /// </summary>
        public static string RootName(RegistryKey root)
        {
            if (ReferenceEquals(root, Registry.LocalMachine)) return "HKLM";
            if (ReferenceEquals(root, Registry.CurrentUser)) return "HKCU";
            if (ReferenceEquals(root, Registry.ClassesRoot)) return "HKCR";
            return root.Name;
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;

namespace Ncst.Core
{
    /// <summary>
    /// 实时日志：主窗口底部日志列表绑定 Entries。
    /// 任意线程都可调用；有界面线程时，条目统一回到界面线程添加。
    /// </summary>
    public static class Logger
    {
        /// <summary>One log line: time, level and text.</summary>
        public class Entry
        {
            public string Time { get; set; }
            public LogLevel Level { get; set; }
            public string Message { get; set; }
        }

        public static ObservableCollection<Entry> Entries { get; } = new ObservableCollection<Entry>();

        /// <summary>
        /// The dispatcher of the first logging thread that has one (the WPF UI thread); worker
        /// threads never own a dispatcher, so they do not take this place.
        /// </summary>
        private static Dispatcher _ui;

        public static void Info(string message) { Add(LogLevel.Info, message); }
        public static void Ok(string message) { Add(LogLevel.Ok, message); }
        public static void Warn(string message) { Add(LogLevel.Warn, message); }
        public static void Err(string message) { Add(LogLevel.Err, message); }

        private static void Add(LogLevel level, string message)
        {
            var e = new Entry { Time = DateTime.Now.ToString("HH:mm:ss"), Level = level, Message = message };
            if (_ui == null) _ui = Dispatcher.FromThread(Thread.CurrentThread);
            if (_ui == null || _ui.CheckAccess()) Entries.Add(e);
            else _ui.BeginInvoke((Action)(() => Entries.Add(e)));
        }
    }
}

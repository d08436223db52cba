/*
 * Main shell of the app. All pages are built once into _pages, whose indices must match the
 * navigation list, and PageHost is pointed at the chosen instance on each selection change.
 * Because instances are reused, a page keeps its state when you switch away and back. The window
 * keeps the shared log list scrolled to its newest entry. Depending on App's switches, it also
 * adds timers or Loaded handlers that select pages and exit for automated checks. Navigation items
 * at index 14 and above are shortcuts: each runs an action on a page, then moves the selection to
 * that page.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ncst.Core;
using Ncst.Pages;

namespace Ncst.Views
{
    /// <summary>
    /// 主窗口 — 左侧分类导航 + 右侧页面 + 底部实时日志
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly Page[] _pages;

        public MainWindow()
        {
            InitializeComponent();
            // 自适应当前屏幕工作区，避免 1366x768 等小屏窗口超出可视区而按钮被挤出屏幕。
            if (this.Width > SystemParameters.WorkArea.Width) this.Width = SystemParameters.WorkArea.Width;
            if (this.Height > SystemParameters.WorkArea.Height) this.Height = SystemParameters.WorkArea.Height;
            // 页面顺序需与 views/mainwindow.xaml 中导航列表的顺序严格对应！
            _pages = new Page[]
            {
                new BasicPage(),        // 0 · 新机初始化 · 基础设置 + 健康软件
                new UwpPage(),          // 1 · UWP应用管理（独立板块）
                new EnvPage(),          // 2 · 运行库安装
                new SoftwarePage(),     // 3 · 应用商店（winget）
                new MaintenancePage(),  // 4 · 系统维护工具
                new OobePage(),         // 5 · OOBE 智能向导
                new InspectPage(),      // 6 · 系统检测
                new NewOptimizePage(),  // 7 · 实机检测与优化中心
                new FontSettingsPage(), // 8 · 字体设置（备份/恢复）
                new DxCheckPage(),      // 9 · DirectX 诊断
                new AboutAuthorPage(),  // 10 · 关于作者
                new DonatePage(),       // 11 · 打赏作者
                new DisclaimerInfoPage(),// 12 · 用户协议/免责声明
            };
            // 实机检测与优化中心接入整机维护板块
            ((NewOptimizePage)_pages[7]).AttachMaintenance((MaintenancePage)_pages[4]);
            // On first load, item 0 is selected if nothing is shown yet. Setting SelectedIndex
            // raises SelectionChanged, which does the navigation. The Loaded handlers added below
            // for the test modes run after this one, so their selection wins.
            this.Loaded += (s, e) =>
            {
                if (PageHost.Content == null && NavList.SelectedIndex < 0) NavList.SelectedIndex = 0;
            };

            // 日志自动滚动到底部
            Logger.Entries.CollectionChanged += (s, e) =>
            {
                // Only Add actions scroll. A Clear raises Reset and is ignored. The count check
                // avoids indexing an empty list.
                if (e.Action == NotifyCollectionChangedAction.Add && LogList.Items.Count > 0)
                {
                    LogList.ScrollIntoView(LogList.Items[LogList.Items.Count - 1]);
                }
            };

            Logger.Ok("新机快速设置工具 v1.0.6 已启动（管理员权限） — 示例作者");

            // 自动测试模式：若带 --autotest 参数，循环切换所有板块后自动退出
            if (App.AutoTest)
            {
                // The closure keeps page as a running counter. With 13 pages, ticks 1–13 select
                // items 0–12, and tick 14 (about 11.2 s after start) stops the timer and exits
                // with code 0.
                int page = 0;
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(800);
                timer.Tick += (s, e) =>
                {
                    if (page >= _pages.Length)
                    {
                        timer.Stop();
                        Application.Current.Shutdown(0);
                        return;
                    }
                    NavList.SelectedIndex = page;
                    Logger.Info("[AUTOTEST] 切换到板块 " + (page + 1));
                    page++;
                };
                timer.Start();
            }

            // 自动硬盘检测（--disktest）：跳到「系统检测」页并跑一次硬盘检测，供外部验证
            if (App.DiskTest)
            {
                this.Loaded += (s, e) =>
                {
                    try
                    {
                        // A failure shuts down with exit code 1, while the other automated paths
                        // exit with 0.
                        NavList.SelectedIndex = 6;  // 系统检测板块
                        ((InspectPage)_pages[6]).RunDiskTestAuto();
                    }
                    catch (Exception ex)
                    {
                        Logger.Err("自动硬盘检测启动失败：" + ex.Message);
                        Application.Current.Shutdown(1);
                    }
                };
            }

            // 实机优化中心自动校验（--uiopt）：跳到优化中心页，8 秒后自动退出，供外部验证
            if (App.UiOpt)
            {
                this.Loaded += (s, e) =>
                {
                    // The timer is started even if selecting the page throws, so this mode always
                    // exits about 8 s after load.
                    try { NavList.SelectedIndex = 7; }
                    catch (Exception ex) { Logger.Err("UI 验证定位失败：" + ex.Message); }
                    var uiTimer = new DispatcherTimer();
                    uiTimer.Interval = TimeSpan.FromSeconds(8);
                    uiTimer.Tick += (ss, ee) => { uiTimer.Stop(); Application.Current.Shutdown(0); };
                    uiTimer.Start();
                };
            }
        }

        /// <summary>
        /// Every index change comes through here, whether from the user, from the Loaded handlers,
        /// from the test timers, or from this method's own reselection.
        /// </summary>
        private void NavList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = NavList.SelectedIndex;
            if (index < 0) return;
            // 快捷致用项（14+）：点击后自动跳转对应功能板块（优化中心 / 整机维护）再执行动作
            if (index >= 14)
            {
                // Example: index 14 gives shortcut 0 and target 7, which runs RunAllNow. Index 15
                // gives shortcut 1 and target 4, which runs DoClean. Any index above 15 goes to
                // page 4 and runs no action.
                int shortcut = index - 14;
                int target = (shortcut == 0) ? 7 : 4;     // 全面优化→优化中心，整机深度清理→整机维护
                PageHost.Navigate(_pages[target]);
                if (shortcut == 0) ((NewOptimizePage)_pages[7]).RunAllNow();
                else if (shortcut == 1) ((MaintenancePage)_pages[4]).DoClean();
                // This assignment re-enters the handler with an index below 14, which navigates to
                // the same page again. The return stops this outer call from going on.
                NavList.SelectedIndex = target;            // 高亮同步到目标板块
                return;
            }
            // 非致用项（0-12）：不跳转导航，仅切换右侧页面
            if (index >= _pages.Length) return;
            PageHost.Navigate(_pages[index]);
        }

        private void BtnClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clears the shared Logger collection. That raises a Reset, which the scroll handler
            // ignores.
            Logger.Entries.Clear();
        }

        private void BtnDouyin_Click(object sender, RoutedEventArgs e)
        {
            // 直接跳转作者抖音主页
            Cmd.OpenUrl("https://www.douyin.com/user/example-author");
            Logger.Info("已打开作者抖音主页");
        }

        private void BtnBlog_Click(object sender, RoutedEventArgs e)
        {
            Cmd.OpenUrl("https://www.author-blog.example");
            Logger.Info("已打开作者博客：www.author-blog.example");
        }
    }
}

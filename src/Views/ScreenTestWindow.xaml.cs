/*
 * Borderless, topmost, maximized window that fills the screen with one solid colour at a time, for
 * spotting faulty pixels. ColorBrushes and Names are parallel arrays read at _index. NextColor
 * advances the index cyclically on a click or a navigation key, and Esc closes the window. A
 * one-shot timer fades the hint text three seconds after opening.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ncst.Views
{
    /// <summary>
    /// 新机色块屏幕测试 — 纯白/纯黑/纯红/纯绿/纯蓝循环
    /// 操作：单击或空格切换下一色，Esc 退出
    /// 用于检测亮点、坏点、色偏
    /// </summary>
    public partial class ScreenTestWindow : Window
    {
        /// <summary>
        /// Must stay the same length as Names, because both are indexed by _index. _index starts at
        /// 0 (white), so the first advance shows black.
        /// </summary>
        private static readonly Brush[] ColorBrushes = { Brushes.White, Brushes.Black, Brushes.Red, Brushes.Green, Brushes.Blue };
        private static readonly string[] Names = { "纯白", "纯黑", "纯红", "纯绿", "纯蓝" };
        private int _index;
        private readonly DispatcherTimer _fadeTimer;

        public ScreenTestWindow()
        {
            InitializeComponent();
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowState = WindowState.Maximized;
            Topmost = true;
            ShowInTaskbar = false;
            KeyDown += OnKeyDown;
            // 进入窗口后3秒淡出提示文字，保证全屏纯色干净
            _fadeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            _fadeTimer.Tick += (s, e) =>
            {
                // The timer is stopped on its first tick, so the fade runs only once.
                _fadeTimer.Stop();
                HintText.BeginAnimation(UIElement.OpacityProperty,
                    new System.Windows.Media.Animation.DoubleAnimation(1, 0,
                        TimeSpan.FromSeconds(1)));
            };
            _fadeTimer.Start();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { Close(); return; }
            if (e.Key == Key.Space || e.Key == Key.Right || e.Key == Key.Down ||
                e.Key == Key.Next) { NextColor(); return; }
        }

        private void RootGrid_MouseDown(object sender, MouseButtonEventArgs e) { NextColor(); }

        private void NextColor()
        {
            // Example: from _index 4 (blue), (4+1) % 5 = 0 wraps back to white.
            _index = (_index + 1) % ColorBrushes.Length;
            RootGrid.Background = ColorBrushes[_index];
            HintText.Text = Names[_index];
            // On black (index 1) the hint is gray so it stays readable. Other colours get black at
            // alpha 102 of 255, about 40%. After the fade, the animation holds opacity at 0, so
            // later text changes stay invisible.
            HintText.Foreground = _index == 1 ? Brushes.Gray
                : new SolidColorBrush(Color.FromArgb(102, 0, 0, 0));
        }
    }
}

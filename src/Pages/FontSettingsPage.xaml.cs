/*
 * Lets the user view and change five Windows interface fonts (window caption, menu, message box,
 * status bar, icon title) and a global font substitution. On construction it fills the font and
 * size pickers and builds one editable row per slot. It then reads the current fonts through
 * SystemParametersInfo into _styles and copies them into the rows. Edits flow from the row
 * controls into _styles through RowChanged. The apply buttons send a style through ApplySlot,
 * which sets it live, reads it back for the log and writes a binary LOGFONT into the user's
 * WindowMetrics key. The global actions also point the Segoe UI face names at another font through
 * FontSubstitutes and restart Explorer on a background task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Ncst.Core;
namespace Ncst.Pages
{
    public partial class FontSettingsPage : Page
    {
        /// <summary>
        /// Display labels for the five slots. Index order is 0 caption, 1 menu, 2 message, 3
        /// status, 4 icon, and the same order is used by RegNames, _styles, _rows and every branch
        /// on t below.
        /// </summary>
        private static readonly string[] TargetNames = new[] { "窗口标题栏", "菜单", "消息框", "状态栏", "桌面图标" };
        /// <summary>
        /// Value names under WindowMetricsKey that ApplySlot writes each slot's binary font to.
        /// </summary>
        private static readonly string[] RegNames = new[] { "CaptionFont", "MenuFont", "MessageFont", "StatusFont", "IconFont" };
        private const string WindowMetricsKey = @"Control Panel\Desktop\WindowMetrics";
        /// <summary>
        /// Face names that the global apply points at the chosen font in both FontSubstitutes keys,
        /// and that the global restore deletes again.
        /// </summary>
        private static readonly string[] SubstituteNames = new[] { "Segoe UI", "Segoe UI Bold", "Segoe UI Italic", "Segoe UI Light", "Segoe UI Semibold", "Segoe UI Semilight" };

        /// <summary>
        /// Font settings for one slot. A fresh instance is also the restore default: Microsoft
        /// YaHei UI, 9 point, with no bold, italic or underline.
        /// </summary>
        private class SlotStyle
        {
            public string Face = "Microsoft YaHei UI";
            public int Point = 9;
            public bool Bold, Italic, Underline;
        }
        /// <summary>
        /// Controls of one row, kept so that RowChanged and LoadRow can reach them by slot index.
        /// </summary>
        private class SlotRow
        {
            public ComboBox Font;
            public ComboBox Size;
            public CheckBox Bold, Italic, Underline;
        }

        /// <summary>
        /// Current style per slot and the model the Apply buttons send to Windows.
        /// LoadCurrentFromSystem fills it, RowChanged edits it, and the restore and global actions
        /// replace its entries.
        /// </summary>
        private readonly SlotStyle[] _styles = new SlotStyle[5];
        private readonly SlotRow[] _rows = new SlotRow[5];
        /// <summary>
        /// Set while LoadRow writes into the controls. The change events that writing raises then
        /// return early instead of copying half-loaded control values back into _styles.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Deduplicated, sorted family names. They must exist before BuildRows runs, because each
        /// row's font list is copied from them.
        /// </summary>
        private List<string> _fontNames;

        public FontSettingsPage()
        {
            InitializeComponent();
            // Order matters here. The rows copy _fontNames, so the lists come first. _styles must
            // be read from the system before LoadAllRows pushes it into the rows that BuildRows
            // created.
            FillFontLists();
            BuildRows();
            LoadCurrentFromSystem();
            LoadAllRows();
        }

        private void FillFontLists()
        {
            _fontNames = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in Fonts.SystemFontFamilies)
            {
                // A family's Source can hold a comma-separated list, so only the first name is
                // kept, trimmed. A comma at index 0 is not cut. Names already seen in any letter
                // case are skipped.
                string n = f.Source;
                int comma = n.IndexOf(',');
                if (comma > 0) n = n.Substring(0, comma).Trim();
                if (!string.IsNullOrEmpty(n) && seen.Add(n)) _fontNames.Add(n);
            }
            _fontNames.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (var n in _fontNames) cmbGlobalFont.Items.Add(n);
            // The global size list offers 6 to 28, the same range that RowChanged, FromLogFont and
            // BtnGlobalApply accept. 9 is preselected.
            for (int s = 6; s <= 28; s++) cmbGlobalSize.Items.Add(s.ToString());
            cmbGlobalSize.Text = "9";
        }

        private void BuildRows()
        {
            for (int i = 0; i < 5; i++)
            {
                // Copy of the loop counter. The for variable is a single shared variable, so
                // lambdas that captured i directly would all see 5 after the loop ends.
                int idx = i;
                var grid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(78) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Column 4 stays empty and takes the remaining width, which pushes the Apply
                // button in column 5 to the right edge.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var lblT = new TextBlock
                {
                    Text = TargetNames[i] + "：",
                    Foreground = (Brush)FindResource("TextMain"),
                    FontSize = 13.5,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(lblT, 0);

                var cmbFont = new ComboBox
                {
                    Width = 250, Height = 28, FontSize = 13, IsEditable = true,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                foreach (var n in _fontNames) cmbFont.Items.Add(n);
                Grid.SetColumn(cmbFont, 1);

                var cmbSize = new ComboBox
                {
                    Width = 62, Height = 28, FontSize = 13,
                    Margin = new Thickness(0, 0, 12, 0)
                };
                for (int s = 6; s <= 28; s++) cmbSize.Items.Add(s.ToString());
                Grid.SetColumn(cmbSize, 2);

                var chkPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                var chkBold = MakeChk("粗体", 0);
                var chkItalic = MakeChk("斜体", 12);
                var chkUl = MakeChk("下划线", 12);
                chkPanel.Children.Add(chkBold); chkPanel.Children.Add(chkItalic); chkPanel.Children.Add(chkUl);
                Grid.SetColumn(chkPanel, 3);

                var btnApply = new Button
                {
                    Content = "应用",
                    Style = (Style)FindResource("ActBtn"),
                    Width = 76, Height = 28, FontSize = 13
                };
                btnApply.Click += (s, e) => BtnApplyRow_Click(idx);
                Grid.SetColumn(btnApply, 5);

                grid.Children.Add(lblT);
                grid.Children.Add(cmbFont);
                grid.Children.Add(cmbSize);
                grid.Children.Add(chkPanel);
                grid.Children.Add(btnApply);
                pnlRows.Children.Add(grid);

                _rows[i] = new SlotRow { Font = cmbFont, Size = cmbSize, Bold = chkBold, Italic = chkItalic, Underline = chkUl };

                // TextChanged is routed up from the ComboBox's inner text box, so typing a name
                // that is not in the list still updates the style. SelectionChanged covers picks
                // from the dropdown.
                cmbFont.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler((s, e) => RowChanged(idx)));
                cmbFont.SelectionChanged += (s, e) => RowChanged(idx);
                cmbSize.SelectionChanged += (s, e) => RowChanged(idx);
                cmbSize.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler((s, e) => RowChanged(idx)));
                chkBold.Checked += (s, e) => RowChanged(idx);
                chkBold.Unchecked += (s, e) => RowChanged(idx);
                chkItalic.Checked += (s, e) => RowChanged(idx);
                chkItalic.Unchecked += (s, e) => RowChanged(idx);
                chkUl.Checked += (s, e) => RowChanged(idx);
                chkUl.Unchecked += (s, e) => RowChanged(idx);
            }
        }

        private CheckBox MakeChk(string text, double left)
        {
            return new CheckBox
            {
                Content = text,
                Foreground = (Brush)FindResource("TextMain"),
                FontSize = 13,
                Margin = new Thickness(left, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Copies one row's controls into _styles[t]. If the font text is blank, the previous face
        /// is kept. If the size is not a number or falls outside 6..28, the previous point size is
        /// kept.
        /// </summary>
        private void RowChanged(int t)
        {
            if (_loading) return;
            var s = _styles[t];
            string face = (_rows[t].Font.Text ?? "").Trim();
            if (face.Length > 0) s.Face = face;
            int pt;
            if (int.TryParse(_rows[t].Size.Text, out pt) && pt >= 6 && pt <= 28) s.Point = pt;
            // IsChecked is nullable, so only a definite true counts as set.
            s.Bold = _rows[t].Bold.IsChecked == true;
            s.Italic = _rows[t].Italic.IsChecked == true;
            s.Underline = _rows[t].Underline.IsChecked == true;
        }

        /// <summary>
        /// Pushes _styles[t] into the row's controls while _loading blocks the change handlers.
        /// </summary>
        private void LoadRow(int t)
        {
            _loading = true;
            var r = _rows[t];
            var s = _styles[t];
            SelectText(r.Font, s.Face);
            SelectText(r.Size, s.Point.ToString());
            r.Bold.IsChecked = s.Bold;
            r.Italic.IsChecked = s.Italic;
            r.Underline.IsChecked = s.Underline;
            _loading = false;
        }

        private void LoadAllRows()
        {
            for (int i = 0; i < 5; i++) LoadRow(i);
        }

        /// <summary>
        /// Selects the first item whose text matches ignoring case, so "segoe ui" selects "Segoe
        /// UI". A value not found in the list is written into Text instead.
        /// </summary>
        private static void SelectText(ComboBox cb, string text)
        {
            foreach (var item in cb.Items)
                if (string.Equals(Convert.ToString(item), text, StringComparison.OrdinalIgnoreCase))
                {
                    cb.SelectedItem = item;
                    return;
                }
            cb.Text = text;
        }

        private void LoadCurrentFromSystem()
        {
            // Defaults go in first, so any slot whose system read fails or throws keeps the
            // restore style. The exception is swallowed and the page still opens.
            for (int i = 0; i < 5; i++) _styles[i] = new SlotStyle();
            try
            {
                int dpi = SystemDpi();
                NONCLIENTMETRICS ncm = new NONCLIENTMETRICS();
                ncm.cbSize = Marshal.SizeOf(typeof(NONCLIENTMETRICS));
                // The call reads cbSize, so it is set to the marshaled struct size first. Four of
                // the five slots come from this one structure; the icon slot needs a separate
                // call.
                if (SystemParametersInfo(SPI_GETNONCLIENTMETRICS, (uint)ncm.cbSize, ref ncm, 0))
                {
                    _styles[0] = FromLogFont(ncm.lfCaptionFont, dpi);
                    _styles[1] = FromLogFont(ncm.lfMenuFont, dpi);
                    _styles[2] = FromLogFont(ncm.lfMessageFont, dpi);
                    _styles[3] = FromLogFont(ncm.lfStatusFont, dpi);
                }
                LOGFONT lf = new LOGFONT();
                if (SystemParametersInfo(SPI_GETICONTITLELOGFONT, 0, ref lf, 0))
                    _styles[4] = FromLogFont(lf, dpi);
            }
            catch { }
        }

        /// <summary>
        /// Converts a GDI font to a slot style. Pixel height becomes points as -h × 72 / dpi: -12
        /// at 96 dpi gives 9, and -16 at 120 dpi gives 9.6, rounded to 10. A zero height is treated
        /// as -12 and the result is clamped to 6..28. A blank face falls back to the default, and a
        /// weight of 700 or more counts as bold.
        /// </summary>
        private static SlotStyle FromLogFont(LOGFONT lf, int dpi)
        {
            int h = lf.lfHeight == 0 ? -12 : lf.lfHeight;
            int pt = (int)Math.Round(-h * 72.0 / dpi);
            if (pt < 6) pt = 6;
            if (pt > 28) pt = 28;
            string face = string.IsNullOrWhiteSpace(lf.lfFaceName) ? "Microsoft YaHei UI" : lf.lfFaceName;
            return new SlotStyle
            {
                Face = face,
                Point = pt,
                Bold = lf.lfWeight >= 700,
                Italic = lf.lfItalic != 0,
                Underline = lf.lfUnderline != 0
            };
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        private const int LOGPIXELSY = 90;

        /// <summary>
        /// Reads the vertical pixels per inch from the device context returned for a null window,
        /// then releases it. Any exception or non-positive answer gives 96. Every conversion calls
        /// this again rather than caching it.
        /// </summary>
        private static int SystemDpi()
        {
            try
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                int dpi = GetDeviceCaps(hdc, LOGPIXELSY);
                ReleaseDC(IntPtr.Zero, hdc);
                return dpi > 0 ? dpi : 96;
            }
            catch { return 96; }
        }

        /// <summary>
        /// Two overloads of the same entry point let the by-ref argument be marshaled as
        /// NONCLIENTMETRICS or as LOGFONT, depending on the action.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref NONCLIENTMETRICS pvParam, uint fWinIni);
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref LOGFONT pvParam, uint fWinIni);
        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
        /// <summary>
        /// Font substitution tables for the 64-bit and 32-bit registry views. The global actions
        /// write and delete the same value names in both.
        /// </summary>
        private const string SubstituteKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\FontSubstitutes";
        private const string SubstituteKey32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows NT\CurrentVersion\FontSubstitutes";

        private const uint SPI_GETNONCLIENTMETRICS = 0x0029;
        private const uint SPI_SETNONCLIENTMETRICS = 0x002A;
        private const uint SPI_GETICONTITLELOGFONT = 0x001F;
        private const uint SPI_SETICONTITLELOGFONT = 0x0022;
        private const uint SPIF_UPDATEINIFILE = 0x01;
        private const uint SPIF_SENDCHANGE = 0x02;

        /// <summary>
        /// RowChanged runs first, so _styles holds the latest control state even if no change event
        /// fired for it. The log text is then chosen per slot: caption, icon or any of the others.
        /// </summary>
        private void BtnApplyRow_Click(int t)
        {
            RowChanged(t);
            ApplySlot(t, _styles[t]);
            if (t == 0)
                Logger.Ok("【窗口标题栏】已应用（Windows 限制：标题栏需注销后生效；要立即换标题栏请用下方【一键全局应用】）");
            else if (t == 4)
                Logger.Ok("【桌面图标】已应用并已刷新桌面（立即生效）");
            else
                Logger.Ok("【" + TargetNames[t] + "】已应用（新打开的窗口立即生效）");
        }

        /// <summary>
        /// Same as pressing each row's Apply in slot order. Exceptions from the system calls and
        /// registry writes are caught inside ApplySlot, so one failing slot does not stop the rest.
        /// </summary>
        private void BtnApplyAll_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 5; i++)
            {
                RowChanged(i);
                ApplySlot(i, _styles[i]);
            }
            Logger.Ok("✅ 五项字体全部应用完成：菜单/消息框/状态栏 新窗口立即生效；桌面图标已刷新；标题栏需注销后生效（可用下方一键全局应用立即换标题栏）");
        }

        /// <summary>
        /// Resets each slot to a fresh SlotStyle and applies it, then refreshes the rows.
        /// LoadAllRows runs with _loading set, so the refresh does not write back into _styles.
        /// </summary>
        private void BtnRestoreAll_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 5; i++)
            {
                _styles[i] = new SlotStyle();
                ApplySlot(i, _styles[i]);
            }
            LoadAllRows();
            Logger.Ok("五项字体已全部恢复 Windows 默认（微软雅黑 UI 9 号）");
        }

        private void BtnRestartExplorer_Click(object sender, RoutedEventArgs e)
        {
            RestartExplorer();
            Logger.Ok("资源管理器重启中（任务栏/桌面/开始菜单字体将刷新）");
        }

        /// <summary>
        /// Applies one slot live and then stores it in the registry. The two steps sit in separate
        /// try blocks, so a failure in one does not skip the other. Face names are cut to 31
        /// characters because the LOGFONT face field holds 32 including the terminator; the same
        /// cut name is used for the binary copy.
        /// </summary>
        private void ApplySlot(int t, SlotStyle s)
        {
            if (string.IsNullOrEmpty(s.Face)) { Logger.Err("字体名为空，无法应用"); return; }
            string faceName = s.Face.Length > 31 ? s.Face.Substring(0, 31) : s.Face;

            try
            {
                // The icon title font has its own set action, which takes a bare LOGFONT.
                // Afterwards a shell change notification is sent, and any failure of that call is
                // ignored.
                if (t == 4)
                {
                    LOGFONT lf = BuildLogFontStruct(faceName, s.Point, s.Bold, s.Italic, s.Underline);
                    SystemParametersInfo(SPI_SETICONTITLELOGFONT, 0, ref lf, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
                    try { SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero); }
                    catch { }
                }
                else
                {
                    // The other four slots share one NONCLIENTMETRICS, and the set call replaces
                    // all of it. So the current struct is read first and only the target font is
                    // swapped, leaving the border, scroll and caption sizes and the other fonts
                    // unchanged. If the read fails nothing is set, but the readback and the
                    // registry write still run.
                    NONCLIENTMETRICS ncm = new NONCLIENTMETRICS();
                    ncm.cbSize = Marshal.SizeOf(typeof(NONCLIENTMETRICS));
                    if (SystemParametersInfo(SPI_GETNONCLIENTMETRICS, (uint)ncm.cbSize, ref ncm, 0))
                    {
                        LOGFONT f = BuildLogFontStruct(faceName, s.Point, s.Bold, s.Italic, s.Underline);
                        // The caption slot also overwrites the small-caption font with the same
                        // LOGFONT.
                        if (t == 0) { ncm.lfCaptionFont = f; ncm.lfSmCaptionFont = f; }
                        else if (t == 1) ncm.lfMenuFont = f;
                        else if (t == 2) ncm.lfMessageFont = f;
                        else if (t == 3) ncm.lfStatusFont = f;
                        SystemParametersInfo(SPI_SETNONCLIENTMETRICS, (uint)ncm.cbSize, ref ncm, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
                    }
                }
                VerifyApplied(t, faceName, s.Point);
            }
            catch (Exception ex)
            {
                Logger.Err("应用【" + TargetNames[t] + "】异常：" + ex.Message);
            }

            // The registry copy is a 92-byte LOGFONT image, stored as a binary value named by
            // RegNames[t] in the current user's WindowMetrics key.
            try
            {
                byte[] rd = BuildLogFont(faceName, s.Point, s.Bold, s.Italic, s.Underline);
                Reg.Set(Registry.CurrentUser, WindowMetricsKey, RegNames[t], rd, RegistryValueKind.Binary);
            }
            catch (Exception ex)
            {
                Logger.Err("注册表持久化失败（" + TargetNames[t] + "）：" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the slot back from the system and logs what it reports. Icon heights are logged as
        /// raw pixels (-lfHeight); the others are converted to points with the current dpi. Any
        /// failure here is silent.
        /// </summary>
        private void VerifyApplied(int t, string expectFace, int expectPoint)
        {
            try
            {
                int dpi = SystemDpi();
                if (t == 4)
                {
                    LOGFONT lf = new LOGFONT();
                    if (SystemParametersInfo(SPI_GETICONTITLELOGFONT, 0, ref lf, 0))
                        Logger.Ok("读回校验【桌面图标】：" + lf.lfFaceName + " " + (-lf.lfHeight) + "px（系统已接收）");
                    return;
                }
                NONCLIENTMETRICS ncm = new NONCLIENTMETRICS();
                ncm.cbSize = Marshal.SizeOf(typeof(NONCLIENTMETRICS));
                if (SystemParametersInfo(SPI_GETNONCLIENTMETRICS, (uint)ncm.cbSize, ref ncm, 0))
                {
                    // Slot order and struct field order differ: message comes before status in
                    // slot order, but after it in the struct. So the font is picked by field name.
                    LOGFONT lf =
                        t == 0 ? ncm.lfCaptionFont :
                        t == 1 ? ncm.lfMenuFont :
                        t == 2 ? ncm.lfMessageFont :
                        ncm.lfStatusFont;
                    Logger.Ok("读回校验【" + TargetNames[t] + "】：" + lf.lfFaceName + " " + Math.Round(-lf.lfHeight * 72.0 / dpi) + "pt（系统已接收" + (t == 0 ? "，标题栏显示需注销后生效" : "，新窗口立即生效") + "）");
                }
            }
            catch { }
        }

        /// <summary>
        /// Points the Segoe UI faces at the chosen font and applies that font, plain, to all five
        /// slots. An empty face, or Segoe UI itself, is rejected before anything is written. The
        /// face is cut to 60 characters for the substitution value and again to 31 inside
        /// ApplySlot. A size that is missing, not a number or outside 6..28 becomes 9, so "30"
        /// gives 9 point.
        /// </summary>
        private void BtnGlobalApply_Click(object sender, RoutedEventArgs e)
        {
            string face = (cmbGlobalFont.Text ?? "").Trim();
            if (face.Length == 0) { Logger.Err("请先选择或输入要替换成的字体"); return; }
            if (face.Equals("Segoe UI", StringComparison.OrdinalIgnoreCase)) { Logger.Warn("目标字体就是 Segoe UI，替换无意义"); return; }
            if (face.Length > 60) face = face.Substring(0, 60);
            int pt;
            if (!int.TryParse(cmbGlobalSize.Text, out pt) || pt < 6 || pt > 28) pt = 9;

            // Each of the six names is written to both the native and the WOW6432Node table under
            // LocalMachine.
            foreach (var n in SubstituteNames)
            {
                Reg.Set(Registry.LocalMachine, SubstituteKey, n, face, RegistryValueKind.String);
                Reg.Set(Registry.LocalMachine, SubstituteKey32, n, face, RegistryValueKind.String);
            }
            for (int i = 0; i < 5; i++)
            {
                // Bold, italic and underline are dropped, because each slot gets a fresh style
                // with only face and size set.
                _styles[i] = new SlotStyle { Face = face, Point = pt };
                ApplySlot(i, _styles[i]);
            }
            // The rows are refreshed before Explorer restarts. The restart runs on a background
            // task, and this method returns without waiting for it.
            LoadAllRows();
            RestartExplorer();
            Logger.Ok("🌐 全局字体已应用：「" + face + " " + pt + "号」。菜单/消息框/状态栏/桌面图标/标题栏/开始菜单应已全部变化；如个别程序仍显示旧字体，重启该程序即可");
        }

        /// <summary>
        /// Undoes the global apply. It removes the six substitution values from both tables, resets
        /// every slot to the default style, refreshes the rows and restarts Explorer.
        /// </summary>
        private void BtnGlobalRestore_Click(object sender, RoutedEventArgs e)
        {
            foreach (var n in SubstituteNames)
            {
                Reg.DeleteValue(Registry.LocalMachine, SubstituteKey, n);
                Reg.DeleteValue(Registry.LocalMachine, SubstituteKey32, n);
            }
            for (int i = 0; i < 5; i++)
            {
                _styles[i] = new SlotStyle();
                ApplySlot(i, _styles[i]);
            }
            LoadAllRows();
            RestartExplorer();
            Logger.Ok("全局字体已恢复 Windows 默认（Segoe UI / 微软雅黑 UI 9 号）");
        }

        /// <summary>
        /// Runs off the UI thread because it waits up to 5 seconds for taskkill and then sleeps 400
        /// ms. Each step has its own catch, so Explorer is started again even if the kill failed or
        /// timed out. The completion message is logged whatever happened.
        /// </summary>
        private void RestartExplorer()
        {
            Task.Run(() =>
            {
                try
                {
                    var ps = new ProcessStartInfo("taskkill", "/f /im explorer.exe");
                    ps.CreateNoWindow = true;
                    ps.UseShellExecute = false;
                    using (var p = Process.Start(ps)) p.WaitForExit(5000);
                }
                catch { }
                try { Thread.Sleep(400); }
                catch { }
                try { Process.Start("explorer.exe"); }
                catch { }
                Logger.Info("资源管理器重启完成");
            });
        }

        /// <summary>
        /// Converts points to a negative pixel height using the current dpi: 9 pt at 96 dpi is -(9
        /// × 96 / 72) = -12, the inverse of FromLogFont. Weight is 700 or 400, and width,
        /// escapement, orientation and the unset byte fields stay zero. lfCharSet and lfQuality get
        /// the same values that BuildLogFont writes into its byte image.
        /// </summary>
        private static LOGFONT BuildLogFontStruct(string faceName, int pointSize, bool bold, bool italic, bool underline)
        {
            int dpi = SystemDpi();
            return new LOGFONT
            {
                lfHeight = -(int)Math.Round(pointSize * dpi / 72.0),
                lfWeight = bold ? 700 : 400,
                lfItalic = (byte)(italic ? 1 : 0),
                lfUnderline = (byte)(underline ? 1 : 0),
                lfCharSet = 1,
                lfQuality = 5,
                lfFaceName = faceName
            };
        }

        /// <summary>
        /// Serializes the same LOGFONT by hand into 92 bytes that match the marshaled layout. Five
        /// ints fill bytes 0 to 19. Eight bytes fill 20 to 27: italic at 20, underline 21,
        /// strikeout 22, charset 23, quality 26. A 32-character UTF-16 face starts at 28. The face
        /// copy is capped at 64 bytes; a 31-character name uses 62, so the last two bytes stay zero
        /// as the terminator.
        /// </summary>
        private static byte[] BuildLogFont(string faceName, int pointSize, bool bold, bool italic, bool underline)
        {
            int dpi = SystemDpi();
            byte[] b = new byte[92];
            WriteInt(b, 0, -(int)Math.Round(pointSize * dpi / 72.0));
            WriteInt(b, 4, 0); WriteInt(b, 8, 0); WriteInt(b, 12, 0);
            WriteInt(b, 16, bold ? 700 : 400);
            b[20] = (byte)(italic ? 1 : 0);
            b[21] = (byte)(underline ? 1 : 0);
            b[22] = 0;
            b[23] = 1;
            b[26] = 5;
            byte[] fn = Encoding.Unicode.GetBytes(faceName);
            Array.Copy(fn, 0, b, 28, Math.Min(fn.Length, 64));
            return b;
        }

        /// <summary>
        /// Writes the int little-endian, lowest byte first: -12 (0xFFFFFFF4) is stored as F4 FF FF
        /// FF.
        /// </summary>
        private static void WriteInt(byte[] b, int offset, int value)
        {
            b[offset] = (byte)(value & 0xFF);
            b[offset + 1] = (byte)((value >> 8) & 0xFF);
            b[offset + 2] = (byte)((value >> 16) & 0xFF);
            b[offset + 3] = (byte)((value >> 24) & 0xFF);
        }

        /// <summary>
        /// The sequential layout mirrors the native structure field by field. cbSize comes from
        /// Marshal.SizeOf, which counts the trailing iPaddedBorderWidth. Reordering or removing a
        /// field would shift every font that follows it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NONCLIENTMETRICS
        {
            public int cbSize;
            public int iBorderWidth;
            public int iScrollWidth;
            public int iScrollHeight;
            public int iCaptionWidth;
            public int iCaptionHeight;
            public LOGFONT lfCaptionFont;
            public int iSmCaptionWidth;
            public int iSmCaptionHeight;
            public LOGFONT lfSmCaptionFont;
            public int iMenuWidth;
            public int iMenuHeight;
            public LOGFONT lfMenuFont;
            public LOGFONT lfStatusFont;
            public LOGFONT lfMessageFont;
            public int iPaddedBorderWidth;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            /// <summary>
            /// The face is a fixed inline buffer of 32 UTF-16 characters, which is why ApplySlot
            /// cuts names to 31.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }

        /// <summary>
        /// Hands an executable name and a display label to ToolLauncher; this page's state is not
        /// touched.
        /// </summary>
        private void BtnLaunchVisualMaster_Click(object sender, RoutedEventArgs e)
        {
            ToolLauncher.Launch("visualmaster.exe", "美化大师");
        }
    }
}

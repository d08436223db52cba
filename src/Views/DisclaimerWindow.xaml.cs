/*
 * Modal agreement dialog. The agree button is enabled only while the checkbox is checked. Each
 * button sets DialogResult, which closes the window and becomes the ShowDialog value that App
 * tests.
 */
using System.Windows;

namespace Ncst.Views
{
    /// <summary>
    /// 用户协议与免责声明弹窗 — 勾选阅读后方可进入
    /// </summary>
    public partial class DisclaimerWindow : Window
    {
        public DisclaimerWindow()
        {
            InitializeComponent();
        }

        private void ChkAgree_Changed(object sender, RoutedEventArgs e)
        {
            btnAgree.IsEnabled = chkAgree.IsChecked == true;
        }

        private void BtnAgree_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}

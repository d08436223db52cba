/*
 * Password gate dialog. Pressing Enter or clicking the button runs Verify, which trims the input
 * and checks it with DynamicPassword.Verify against the current local time. On success it sets
 * DialogResult to true, which closes the window. On failure it shows an error and selects the text
 * for retyping.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ncst.Core;

namespace Ncst.Views
{
    /// <summary>
    /// 动态密码门禁 — 启动时输入当期动态密码，校验通过后方可进入。
    /// 密码仅 15 分钟有效。
    /// </summary>
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            InitializeComponent();
            txtCode.Focus();
        }

        private void BtnVerify_Click(object sender, RoutedEventArgs e) { Verify(); }
        private void TxtCode_KeyDown(object sender, KeyEventArgs e) { if (e.Key == Key.Return) Verify(); }

        private void Verify()
        {
            string input = txtCode.Text.Trim();
            // 动态密码校验
            if (DynamicPassword.Verify(input, DateTime.Now))
            {
                lblMsg.Text = "";
                DialogResult = true;
                return;
            }
            lblMsg.Text = "❌ 密码错误或已过期！密码仅 15 分钟内有效，请向管理员重新获取当期动态密码。";
            txtCode.SelectAll();
            txtCode.Focus();
        }
    }
}

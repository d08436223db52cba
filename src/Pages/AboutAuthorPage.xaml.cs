/*
 * Page with two buttons. One opens the author's profile page through Cmd.OpenUrl and logs that it
 * did. The other only shows a message box explaining how to follow the author's video channel
 * inside WeChat.
 */
using System.Windows;
using System.Windows.Controls;
using Ncst.Core;

namespace Ncst.Pages
{
    /// <summary>关于作者板块：抖音关注 + 微信视频号说明</summary>
    public partial class AboutAuthorPage : Page
    {
        private const string DouyinUrl = "https://www.douyin.com/user/example-author";

        public AboutAuthorPage()
        {
            InitializeComponent();
        }

        private void BtnFollowDouyin_Click(object sender, RoutedEventArgs e)
        {
            Cmd.OpenUrl(DouyinUrl);
            Logger.Info("已打开作者抖音主页");
        }

        private void BtnFollowShipinhao_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "请用微信扫描左侧【视频号】二维码关注。\n\n也可以直接在微信里搜索：示例作者",
                "关注视频号", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

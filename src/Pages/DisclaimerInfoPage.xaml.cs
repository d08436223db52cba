/*
 * Code-behind that does nothing but load the page's XAML in its constructor.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>用户协议/免责声明板块：与启动弹窗同一份条款</summary>
    public partial class DisclaimerInfoPage : Page
    {
        public DisclaimerInfoPage()
        {
            InitializeComponent();
        }
    }
}

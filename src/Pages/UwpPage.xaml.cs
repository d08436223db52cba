/*
 * Code-behind whose constructor only loads this page's XAML markup.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>UWP应用管理板块</summary>
    public partial class UwpPage : Page
    {
        public UwpPage()
        {
            InitializeComponent();
        }
    }
}

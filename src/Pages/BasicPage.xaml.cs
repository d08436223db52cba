/*
 * Code-behind whose constructor only loads this page's XAML markup.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>新机初始化板块</summary>
    public partial class BasicPage : Page
    {
        public BasicPage()
        {
            InitializeComponent();
        }
    }
}

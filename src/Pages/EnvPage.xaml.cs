/*
 * Code-behind whose constructor only loads this page's XAML markup.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>运行库安装板块</summary>
    public partial class EnvPage : Page
    {
        public EnvPage()
        {
            InitializeComponent();
        }
    }
}

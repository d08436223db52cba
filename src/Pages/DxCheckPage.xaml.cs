/*
 * Code-behind that only loads the page's XAML markup when it is constructed.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>DirectX 诊断板块</summary>
    public partial class DxCheckPage : Page
    {
        public DxCheckPage()
        {
            InitializeComponent();
        }
    }
}

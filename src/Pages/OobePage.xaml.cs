/*
 * Code-behind whose constructor only loads this page's XAML markup.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>OOBE 智能向导板块</summary>
    public partial class OobePage : Page
    {
        public OobePage()
        {
            InitializeComponent();
        }
    }
}

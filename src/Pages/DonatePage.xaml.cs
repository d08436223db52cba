/*
 * Code-behind whose constructor only loads this page's XAML markup.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>打赏作者板块</summary>
    public partial class DonatePage : Page
    {
        public DonatePage()
        {
            InitializeComponent();
        }
    }
}

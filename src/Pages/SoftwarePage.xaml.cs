/*
 * Code-behind that only loads the page's XAML markup when it is constructed.
 */
using System.Windows.Controls;

namespace Ncst.Pages
{
    /// <summary>应用商店（winget）板块</summary>
    public partial class SoftwarePage : Page
    {
        public SoftwarePage()
        {
            InitializeComponent();
        }
    }
}

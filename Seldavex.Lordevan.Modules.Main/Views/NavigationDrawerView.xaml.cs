/*
 * Code-behind for a WPF user control; its layout comes entirely from the paired XAML markup.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Main.Views
{
    /// <summary>
    /// Interaction logic for NavigationDrawerView.xaml
    /// </summary>
    internal partial class NavigationDrawerView : UserControl
    {
        public NavigationDrawerView()
        {
            // Builds the XAML-defined content, so named elements are null until this call runs.
            InitializeComponent();
        }
    }
}

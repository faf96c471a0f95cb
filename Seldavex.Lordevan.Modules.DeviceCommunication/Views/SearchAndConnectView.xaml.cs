/*
 * Code-behind for the search-and-connect user control; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for SearchAndConnectView.xaml
    /// </summary>
    internal partial class SearchAndConnectView : UserControl
    {
        public SearchAndConnectView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the reconnect user control; its constructor only loads the XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for ReconnectView.xaml
    /// </summary>
    internal partial class ReconnectView : UserControl
    {
        public ReconnectView()
        {
            InitializeComponent();
        }
    }
}

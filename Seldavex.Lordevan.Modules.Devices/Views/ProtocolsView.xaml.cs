/*
 * Code-behind for the protocols user control; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Devices.Views
{
    internal partial class ProtocolsView : UserControl
    {
        public ProtocolsView()
        {
            InitializeComponent();
        }
    }
}

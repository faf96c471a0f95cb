/*
 * Code-behind for the missing data user control; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for MissingDataView.xaml
    /// </summary>
    internal partial class MissingDataView : UserControl
    {
        public MissingDataView()
        {
            InitializeComponent();
        }
    }
}

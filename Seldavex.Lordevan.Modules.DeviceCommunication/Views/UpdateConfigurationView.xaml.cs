/*
 * Code-behind for the update configuration user control; its constructor only loads the XAML
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for UpdateConfigurationView.xaml
    /// </summary>
    internal partial class UpdateConfigurationView : UserControl
    {
        public UpdateConfigurationView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the export patients user control; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for ExportPatientsView.xaml
    /// </summary>
    internal partial class ExportPatientsView : UserControl
    {
        public ExportPatientsView()
        {
            InitializeComponent();
        }
    }
}

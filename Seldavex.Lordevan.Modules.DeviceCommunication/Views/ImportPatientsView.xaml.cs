/*
 * Code-behind for the import patients user control; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for ImportPatientsView.xaml
    /// </summary>
    internal partial class ImportPatientsView : UserControl
    {
        public ImportPatientsView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the merge patients user control; its constructor only loads the XAML markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.Views
{
    /// <summary>
    /// Interaction logic for MergePatientsView.xaml
    /// </summary>
    internal partial class MergePatientsView : UserControl
    {
        public MergePatientsView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the patient fields user control; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Devices.Views
{
    internal partial class PatientFieldsView : UserControl
    {
        public PatientFieldsView()
        {
            InitializeComponent();
        }
    }
}

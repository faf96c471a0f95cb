/*
 * Code-behind for a user control that only builds the component tree defined in its markup.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Patients.Views
{
    internal partial class ImportPatientsView : UserControl
    {
        public ImportPatientsView()
        {
            InitializeComponent();
        }
    }
}

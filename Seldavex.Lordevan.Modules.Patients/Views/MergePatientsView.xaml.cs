/*
 * Code-behind for a user control whose constructor only builds the content defined in markup, with
 * no logic of its own.
 */
using System.Windows.Controls;

namespace Seldavex.Lordevan.Modules.Patients.Views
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

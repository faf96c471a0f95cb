/*
 * Clears the patient selection held by the view model's record service when the user presses a
 * mouse button inside the control or presses Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Seldavex.Lordevan.Modules.Patients.ViewModels;

namespace Seldavex.Lordevan.Modules.Patients.Views
{
    internal partial class PatientListView : UserControl
    {
        public PatientListView()
        {
            InitializeComponent();
        }

        private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click whose original source is exactly a Run keeps the selection. The type
            // comparison is exact, so subclasses of Run still clear it.
            if (e.OriginalSource.GetType() == typeof(Run))
                return;

            if (DataContext is PatientListViewModel viewModel)
                viewModel.PatientRecordService.SelectedOverview = null;
        }

        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
                return;

            if (DataContext is PatientListViewModel viewModel)
            {
                viewModel.PatientRecordService.SelectedOverview = null;
                // Escape is marked handled only after a selection is cleared, so the tunnelling
                // key event stops before inner elements see it.
                e.Handled = true;
            }
        }
    }
}

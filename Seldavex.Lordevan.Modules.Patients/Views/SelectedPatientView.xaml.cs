/*
 * Code-behind for the selected-patient view. Pressing Escape clears the selected patient overview
 * unless an edit is in progress. When the view model asks to focus a missing field, the view finds
 * invalid fields grouped by tab: basic and detailed fields under PatientDetails, and mother and
 * alternate-contact fields under ContactInformation. It then switches tab if needed, expands any
 * collapsed Expander and gives the field keyboard focus.
 */
namespace Seldavex.Lordevan.Modules.Patients.Views
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Seldavex.Lordevan.Modules.Patients.ViewModels;
    using Seldavex.Lordevan.Services.EditMode;
    using Seldavex.Lordevan.Utilities;

    /// <summary>
    /// Interaction logic for SelectedPatientView.xaml.
    /// </summary>
    internal partial class SelectedPatientView : UserControl
    {
        public SelectedPatientView()
        {
            this.InitializeComponent();

            // This subscription requires DataContext to already be a SelectedPatientViewModel when
            // InitializeComponent returns, or the dereference throws.
            this.ViewModel.MissingFieldValueFocusRequested += (_, __) => this.FocusMissingField();
        }

        /// <summary>
        /// Null when DataContext is unset or of another type, which the handlers below check for.
        /// </summary>
        public SelectedPatientViewModel ViewModel => this.DataContext as SelectedPatientViewModel;

        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }

            // While editing, Escape is left unhandled so it keeps routing to other handlers.
            if (EditModeService.Instance.IsEditing)
            {
                return;
            }

            if (this.ViewModel is not null)
            {
                // Clearing SelectedOverview deselects the patient, and marking the event handled
                // stops Escape from routing further.
                this.ViewModel.PatientRecordService.SelectedOverview = null;
                e.Handled = true;
            }
        }

        private void FocusMissingField()
        {
            if (this.ViewModel is null)
            {
                return;
            }

            // Holds at most one invalid element per tab; the ContainsKey checks keep the first one
            // found per tab (basic before detailed, mother before alternate contact), which also
            // prevents a duplicate-key exception from Add.
            var invalidVisuals = new Dictionary<SelectedPatientTabItem, UIElement>();

            if (!this.BasicFields.AreVisualChildrenValid(out var invalidBasicVisual))
            {
                invalidVisuals.Add(SelectedPatientTabItem.PatientDetails, invalidBasicVisual);
            }

            if (!invalidVisuals.ContainsKey(SelectedPatientTabItem.PatientDetails)
                && !this.DetailedFields.AreVisualChildrenValid(out var invalidDetailedVisual))
            {
                invalidVisuals.Add(SelectedPatientTabItem.PatientDetails, invalidDetailedVisual);
            }

            if (!this.MotherFields.AreVisualChildrenValid(out var invalidMotherVisual))
            {
                invalidVisuals.Add(SelectedPatientTabItem.ContactInformation, invalidMotherVisual);
            }

            if (!invalidVisuals.ContainsKey(SelectedPatientTabItem.ContactInformation)
                && !this.AlternateContactFields.AreVisualChildrenValid(out var invalidAlternateContactVisual))
            {
                invalidVisuals.Add(SelectedPatientTabItem.ContactInformation, invalidAlternateContactVisual);
            }

            if (!invalidVisuals.Any())
            {
                return;
            }

            // A field on the current tab wins: with invalid fields on both tabs while
            // ContactInformation is selected, the contact field is focused and no tab switch
            // happens.
            if (invalidVisuals.ContainsKey(this.ViewModel.SelectedTabItem))
            {
                ExpandAndFocus(invalidVisuals[this.ViewModel.SelectedTabItem]);
            }
            else
            {
                // Invalid visual is on a different tab
                this.ViewModel.SelectedTabItem = invalidVisuals.Keys.First();
                // The tab is selected before focusing so the element's tab becomes active before
                // Keyboard.Focus is called on it.
                ExpandAndFocus(invalidVisuals.Values.First());
            }
        }

        /// <summary>
        /// Opens the nearest enclosing Expander when collapsed, since a field hidden inside it
        /// cannot take keyboard focus, then focuses the element.
        /// </summary>
        private static void ExpandAndFocus(UIElement element)
        {
            var expander = element.FindVisualParent<Expander>();
            if (expander is not null && !expander.IsExpanded)
            {
                expander.IsExpanded = true;
            }

            Keyboard.Focus(element);
        }
    }
}

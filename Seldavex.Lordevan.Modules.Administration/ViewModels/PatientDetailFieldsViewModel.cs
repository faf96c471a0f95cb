/*
 * Gives the view the four groups of patient detail fields held by PatientDetailFieldListService.
 * Each group is an observable collection that is refilled from the service at construction and
 * again on every navigation to the view. Clearing and re-adding keeps the same collection
 * instances, so existing bindings keep working and show the service's current lists.
 */
using System.Collections.ObjectModel;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;


namespace Seldavex.Lordevan.Modules.Administration.ViewModels {
    internal class PatientDetailFieldsViewModel : NavigationViewModelBase {
        private readonly PatientDetailFieldListService fieldListService;

        public ObservableCollection<PatientDetailField> BasicInformationFields { get; } = new ObservableCollection<PatientDetailField>();
        public ObservableCollection<PatientDetailField> DetailedInformationFields { get; } = new ObservableCollection<PatientDetailField>();
        public ObservableCollection<PatientDetailField> MotherInformationFields { get; } = new ObservableCollection<PatientDetailField>();
        public ObservableCollection<PatientDetailField> AlternateContactInformationFields { get; } = new ObservableCollection<PatientDetailField>();

        public PatientDetailFieldsViewModel(PatientDetailFieldListService fieldListService) {
            this.fieldListService = fieldListService;

            // Filled once here so the lists are populated even before the first navigation.
            InitializeLists();
        }

        protected override string ViewName => ViewNames.PatientDetailFieldsView;

        private void InitializeLists() {
            BasicInformationFields.Clear();
            BasicInformationFields.AddRange(fieldListService.BasicInformationFields);

            DetailedInformationFields.Clear();
            DetailedInformationFields.AddRange(fieldListService.DetailedInformationFields);

            MotherInformationFields.Clear();
            MotherInformationFields.AddRange(fieldListService.MotherInformationFields);

            AlternateContactInformationFields.Clear();
            AlternateContactInformationFields.AddRange(fieldListService.AlternateContactInformationFields);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext) {
            base.OnNavigatedTo(navigationContext);

            // Refilled on every arrival, so changes made to the service's lists since the last
            // visit are shown.
            InitializeLists();
        }
    }
}

/*
 * Drives the screen that lists tests not yet tied to any patient. The user ticks tests, then
 * assigns them to a chosen patient, deletes them, or creates a new patient that becomes the
 * target. The list comes from IUnassignedTestsDataStore and is reloaded whenever that store raises
 * DataChanged and on every navigation to the view. AreAllTestsSelected (true, false, or null for a
 * mixed selection), AreAnySelected and CanSaveChanges are recomputed by UpdateAreAnySelected. That
 * handler listens both to each Test's PropertyChanged and to PatientRecordService's. The target
 * patient is PatientRecordService.SelectedOverview: assign, print and pin act on it, and cancel
 * clears it.
 */
namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    using System.Collections.Generic;
    using Prism.Commands;
    using Prism.Mvvm;
    using Prism.Regions;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using log4net;
    using Seldavex.Lordevan.Atlas;
    using Seldavex.Lordevan.DataModel;
    using Seldavex.Lordevan.Modules.Dialog;
    using Seldavex.Lordevan.PrintDialogInterface;
    using Seldavex.Lordevan.Services.Accounts;
    using Seldavex.Lordevan.Services.Patients;
    using Seldavex.Lordevan.Services.TestsParsing;
    using Seldavex.Lordevan.Services.Unassigned;
    using Seldavex.Lordevan.Services.TestsPresenting;
    using Seldavex.Lordevan.Translations.Properties;
    using Seldavex.Lordevan.Utilities;
    using Enumerations;

    internal class UnassignedTestsViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// One logger shared by all instances, used for failures during assignment and removal.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(UnassignedTestsViewModel));

        private readonly IUnassignedTestsDataStore unassignedTestsDataStore;
        private readonly IPatientDataStore patientDataStore;

        private readonly IDialogPresenter dialogPresenter;

        private readonly TestDataParserService testDataParserService;

        /// <summary>
        /// True when at least one test is ticked and no target patient is chosen.
        /// </summary>
        private bool areAnySelected;
        /// <summary>
        /// True when at least one test is ticked and a target patient is chosen, so it never holds
        /// at the same time as areAnySelected.
        /// </summary>
        private bool canSaveChanges;
        /// <summary>
        /// Replaced as a whole on each refresh rather than edited in place.
        /// </summary>
        private List<TestWrapper> testWrappers;
        /// <summary>
        /// Tri-state: null means some tests are ticked and some are not.
        /// </summary>
        private bool? areAllTestsSelected;

        public UnassignedTestsViewModel(
            IUnassignedTestsDataStore unassignedTestsDataStore,
            IPatientListService patientListService,
            IPatientDataStore patientDataStore,
            PatientRecordService patientRecordService,
            IAccountVerifierService accountVerifierService,
            IDialogPresenter dialogPresenter,
            TestDataParserService testDataParserService,
            IPrintDialogPresenter printDialogPresenter,
            ReportService reportService)
        {
            this.unassignedTestsDataStore = unassignedTestsDataStore;
            this.patientDataStore = patientDataStore;

            AccountVerifierService = accountVerifierService;

            this.dialogPresenter = dialogPresenter;
            this.testDataParserService = testDataParserService;
            PatientRecordService = patientRecordService;
            PatientListService = patientListService;

            // The sort commands only change the list service's sort property; the reordering
            // itself is up to that service.
            SortByNameCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.FirstName; });
            SortByIdCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.PatientId; });
            SortByBirthDateCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.BirthDate; });
            SortByUpdateDateCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.UpdateDate; });
            // Clearing the target makes UpdateAreAnySelected, when the service raises
            // SelectedOverview, move a ticked selection from CanSaveChanges back to
            // AreAnySelected.
            CancelCommand = new DelegateCommand(() => { patientRecordService.SelectedOverview = null; });
            LoadMoreCommand = new DelegateCommand(async () => { await patientListService.LoadMoreAsync(); });
            // The target is cleared after the assignment attempt, whether or not any tests were
            // assigned.
            AssignCommand = new DelegateCommand(async () =>
            {
                await AssignTests();
                patientRecordService.SelectedOverview = null;
            });

            RemoveSelectedTestsCommand = new DelegateCommand(async () => { await DeleteTests(); }, () => AccountVerifierService.CanDeleteTests);
            CreateCommand = new DelegateCommand(Create, () => AccountVerifierService.CanCreatePatient);

            // Both act on the patient chosen as the target, as in the patient list.
            QuickPrintReportCommand = new DelegateCommand(() =>
            {
                if (patientRecordService.SelectedOverview == null)
                {
                    return;
                }

                // Reads the full patient record by the target's id and passes it as a one-item
                // array to the report service before the print dialog is shown.
                reportService.PrintReports(new[] { patientDataStore.Read(patientRecordService.SelectedOverview.Id) }, true, false);
                printDialogPresenter.ShowDialog();
            });
            SetPinnedPatientCommand = new DelegateCommand(() =>
            {
                if (patientRecordService.SelectedOverview != null)
                {
                    patientDataStore.SetPinnedPatient(patientRecordService.SelectedOverview.Id);
                }
            });

            // Any change reported by the store reloads the whole list from it.
            unassignedTestsDataStore.DataChanged += async (sender, args) => await RefreshTests();

            // The same handler is attached to each Test in RefreshTests; the property-name check
            // inside it serves both sources.
            PatientRecordService.PropertyChanged += UpdateAreAnySelected;
        }

        protected override string ViewName => ViewNames.UnassignedTestsView;

        public IPatientListService PatientListService { get; }
        public PatientRecordService PatientRecordService { get; }
        public IAccountVerifierService AccountVerifierService { get; }

        public DelegateCommand SortByNameCommand { get; }
        public DelegateCommand SortByIdCommand { get; }
        public DelegateCommand SortByBirthDateCommand { get; }
        public DelegateCommand SortByUpdateDateCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand LoadMoreCommand { get; }
        public DelegateCommand AssignCommand { get; }
        public DelegateCommand RemoveSelectedTestsCommand { get; }
        public DelegateCommand CreateCommand { get; }
        public DelegateCommand QuickPrintReportCommand { get; }
        public DelegateCommand SetPinnedPatientCommand { get; }

        public List<TestWrapper> TestWrappers
        {
            get { return testWrappers; }
            private set
            {
                // Reference comparison: a newly built list always counts as a change, even if it
                // holds the same tests.
                if (testWrappers == value)
                {
                    return;
                }

                testWrappers = value;
                // This goes through the AreAllTestsSelected setter, so every test in the new list
                // is unticked. For a null or empty list, SelectAllTests returns early and nothing
                // changes.
                AreAllTestsSelected = false;
                OnPropertyChanged();
            }
        }

        public bool? AreAllTestsSelected
        {
            get { return areAllTestsSelected; }
            set
            {
                // A null value from the view, such as clicking a mixed check box, is ignored. Only
                // true or false ticks or unticks every test.
                if (value == true || value == false)
                {
                    SelectAllTests(value.Value);
                }
            }
        }

        public bool AreAnySelected
        {
            get { return areAnySelected; }
            set
            {
                if (value == areAnySelected)
                {
                    return;
                }

                areAnySelected = value;
                OnPropertyChanged();
            }
        }

        public bool CanSaveChanges
        {
            get { return canSaveChanges; }
            set
            {
                if (value == canSaveChanges)
                {
                    return;
                }

                canSaveChanges = value;
                OnPropertyChanged();
            }
        }

        private void SelectAllTests(bool isSelected)
        {
            // With no tests, even the backing field keeps its old value.
            if (TestWrappers == null || !TestWrappers.Any())
            {
                return;
            }

            foreach (var testWrapper in TestWrappers)
            {
                testWrapper.Test.IsSelected = isSelected;
            }

            // The field is written directly, bypassing the setter, which only forwards to this
            // method.
            areAllTestsSelected = isSelected;
            OnPropertyChanged(nameof(AreAllTestsSelected));
        }

        private void UpdateAreAnySelected(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only Test.IsSelected and PatientRecordService.SelectedOverview changes matter; all
            // other property changes from either source are ignored.
            if (propertyChangedEventArgs.PropertyName != nameof(Test.IsSelected)
                && propertyChangedEventArgs.PropertyName != nameof(PatientRecordService.SelectedOverview))
            {
                return;
            }

            // A null list gives false for both values. For an empty list, All is true but Any is
            // false, so UpdateAreAllTestsSelected still picks false.
            var isAnySelected = TestWrappers?.Any(t => t.Test.IsSelected) ?? false;
            var areAllSelected = TestWrappers?.All(t => t.Test.IsSelected) ?? false;

            // Example: three tests with one ticked give isAnySelected true and areAllSelected
            // false, so AreAllTestsSelected becomes null.
            UpdateAreAllTestsSelected(isAnySelected, areAllSelected);
            // Example: two tests ticked with a target chosen gives AreAnySelected false and
            // CanSaveChanges true; clearing the target swaps the two.
            AreAnySelected = isAnySelected && PatientRecordService.SelectedOverview == null;
            CanSaveChanges = isAnySelected && PatientRecordService.SelectedOverview != null;
        }

        private void UpdateAreAllTestsSelected(bool isAnySelected, bool areAllSelected)
        {
            if (!isAnySelected)
            {
                areAllTestsSelected = false;
            }
            else if (areAllSelected)
            {
                areAllTestsSelected = true;
            }
            else
            {
                areAllTestsSelected = null;
            }

            // The change is raised every time, even when the value is the same.
            OnPropertyChanged(nameof(AreAllTestsSelected));
        }

        private async Task AssignTests()
        {
            // The whole assignment runs on the thread pool, including the target check and the
            // reading of the ticked tests.
            await Task.Run(() =>
            {
                if (PatientRecordService.SelectedOverview == null)
                {
                    return;
                }

                var selectedTests = TestWrappers
                    .Where(t => t.Test.IsSelected)
                    .Select(t => t.Test)
                    .ToList();

                if (!selectedTests.Any())
                {
                    return;
                }

                try
                {
                    // The cast requires the selected overview to be a PatientRecord. Every ticked
                    // test is pointed at it before the tests are appended to that patient.
                    selectedTests.ForEach(t => t.PatientRecord = (PatientRecord)PatientRecordService.SelectedOverview);
                    patientDataStore.AppendTests(PatientRecordService.SelectedOverview.Id, selectedTests, false, false);
                }
                catch (Exception e)
                {
                    // On failure, the removal step below is skipped, so the tests stay in the
                    // unassigned store.
                    Log.Error(e);
                    dialogPresenter.ShowGenericDialog(
                        Strings.PatientImportStatusToStringConverter_Convert_Error,
                        Strings.UnassignedTestsViewModel_AssignTests_Cannot_assign_selected_tests,
                        string.Empty,
                        Strings.UnassignedTestsViewModel_AssignTests_OK);

                    return;
                }

                // Removal runs only after the append succeeds. A failure here is only logged, and
                // no dialog is shown.
                try
                {
                    unassignedTestsDataStore.Remove(selectedTests);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            });
        }

        private async Task RefreshTests()
        {
            // Both flags are cleared before the reload and are next recomputed when a selection
            // changes.
            AreAnySelected = false;
            CanSaveChanges = false;

            await Task.Run(() =>
            {
                if (TestWrappers != null && TestWrappers.Any())
                {
                    // Old tests are unhooked so that instances no longer listed stop updating the
                    // flags.
                    TestWrappers.ForEach(t => t.Test.PropertyChanged -= UpdateAreAnySelected);
                }

                // The list is first set to null, raising a change with no items. It is then
                // replaced by one wrapper per restored test, each holding the test and its details
                // parsed as a single test.
                TestWrappers = null;
                TestWrappers = unassignedTestsDataStore
                    .RestoreAll()
                    .Select(t =>
                        new TestWrapper
                        {
                            Test = t,
                            Details = new SingleTestWrapper(t).ToTestDetails(testDataParserService)
                        })
                    .ToList();

                // Handlers are attached only after the setter has unticked the new tests, so that
                // unticking does not call UpdateAreAnySelected.
                TestWrappers.ForEach(t => t.Test.PropertyChanged += UpdateAreAnySelected);
            });

            // Set again once the background work finishes, which unticks every listed test and
            // raises AreAllTestsSelected.
            AreAllTestsSelected = false;
        }

        private async Task RefreshPatients()
        {
            await PatientListService.UpdatePatientsAsync();
            // Applies the same rule for AreAnySelected as UpdateAreAnySelected but leaves
            // CanSaveChanges untouched.
            AreAnySelected = (TestWrappers?.Any(t => t.Test.IsSelected) ?? false) && PatientRecordService.SelectedOverview == null;
        }

        private async void Create()
        {
            var result = await dialogPresenter.ShowDialog(ViewNames.CreateUnassignedTestsPatientView);

            int patientId;
            // Only an int PatientId leads to a selection; a null result or a value of any other
            // type returns with no change.
            switch (result?["PatientId"])
            {
                case int id:
                    patientId = id;
                    break;
                default:
                    return;
            }

            // Selecting the new patient makes it the target for assigning the ticked tests.
            await PatientRecordService.SelectPatientAsync(patientId);
        }

        private async Task DeleteTests()
        {
            var deleteDialogResult = await dialogPresenter.ShowGenericDialog(
                Strings.UnassignedTestsViewModel_DeleteTests_DeleteSelectedTests_Header, 
                Strings.UnassignedTestsViewModel_DeleteTests_DeleteSelectedTests_Body,
                Strings.Common_Cancel,
                Strings.Patients_DeleteWarning_DeleteButton);

            // Confirmation is asked before the ticked tests are gathered.
            if (deleteDialogResult == GenericDialogResult.Cancelled)
            {
                return;
            }

            var selectedTests = TestWrappers
                .Where(t => t.Test.IsSelected)
                .Select(t => t.Test)
                .ToList();

            // Nothing is removed when no test is ticked.
            if (!selectedTests.Any())
            {
                return;
            }

            await Task.Run(() => { unassignedTestsDataStore.Remove(selectedTests); });
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Both refreshes start without being awaited, so they run side by side and navigation
            // returns before either finishes.
            RefreshTests();
            RefreshPatients();
        }
    }
}

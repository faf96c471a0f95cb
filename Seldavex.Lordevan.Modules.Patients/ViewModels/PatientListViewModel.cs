/*
 * Backs the patient list screen by wiring Prism commands to a shared patient list service for
 * paging, refreshing, sorting, pinning, printing, creating patients and starting measurements. The
 * sort commands only change the service's filtering settings. A property observer on the service's
 * AreAnySelected re-evaluates the four commands that act on ticked patients. OperationInProgress
 * disables the create command while a print runs. On navigation the list is reloaded through
 * RefreshAsync, and if GDT reports information type S6302, the named patient is moved to the top
 * of the list and ticked.
 */
namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Seldavex.Lordevan.Atlas;
    using Seldavex.Lordevan.DataModel;
    using Seldavex.Lordevan.Enumerations;
    using Seldavex.Lordevan.Modules.Dialog;
    using Seldavex.Lordevan.Modules.Patients.Services;
    using Seldavex.Lordevan.Modules.Patients.Views;
    using Seldavex.Lordevan.PrintDialogInterface;
    using Seldavex.Lordevan.Services.Accounts;
    using Seldavex.Lordevan.Services.Gdt;
    using Seldavex.Lordevan.Services.Integration;
    using Seldavex.Lordevan.Services.Patients;
    using Seldavex.Lordevan.Translations.Properties;
    using Seldavex.Lordevan.Utilities;
    using Prism.Commands;
    using Prism.Regions;

    /// <summary>
    /// Implementation of the view model for the PatientListView.
    /// </summary>
    internal class PatientListViewModel : NavigationViewModelBase
    {
        private readonly IDialogPresenter dialogPresenter;
        private readonly IPrintDialogPresenter printDialogPresenter;
        private readonly IPatientDataStore patientStore;
        private readonly ReportService reportService;
        private readonly IPinningService pinningService;
        /// <summary>
        /// Backing field for OperationInProgress; only the three print handlers set it, around
        /// their print and dialog calls.
        /// </summary>
        private bool operationInProgress;
        /// <summary>
        /// Keeps the selection observer referenced for as long as this view model is, so its
        /// handler keeps firing.
        /// </summary>
        private PropertyObserver<IPatientListService> selectionObserver;
        private PropertyObserver<IPatientListService> processingObserver;
        /// <summary>
        /// Guards load-more; unlike a Monitor it is released by whichever thread the load resumes on.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim lockObject = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Backing field for IsBusy, set only by LoadMoreAsync.
        /// </summary>
        private bool isBusy;

        public PatientListViewModel(
            IPatientListService patientListService,
            PatientRecordService patientRecordService,
            IAccountVerifierService accountVerifierService,
            TortugaIntegrationService tortugaIntegrationService,
            IPatientDataStore patientStore,
            IDialogPresenter dialogPresenter,
            IPrintDialogPresenter printDialogPresenter,
            ReportService reportService,
            IPinningService pinningService)
        {
            this.patientStore = patientStore;
            this.dialogPresenter = dialogPresenter;
            this.printDialogPresenter = printDialogPresenter;
            this.reportService = reportService;
            this.pinningService = pinningService;

            PatientListService = patientListService;
            PatientRecordService = patientRecordService;
            AccountVerifierService = accountVerifierService;
            TortugaIntegrationService = tortugaIntegrationService;

            // FromAsyncHandler lets the command await LoadMoreAsync; overlapping triggers are
            // dropped by the semaphore inside that method rather than by the command.
            LoadMoreCommand = DelegateCommand.FromAsyncHandler(LoadMoreAsync);
            // Refresh reads the loaded pages again and keeps the ticks; clearing starts over from the
            // first page with nothing ticked.
            RefreshCommand = new DelegateCommand(async () => { await patientListService.UpdatePatientsAsync(); });
            ClearSearchCommand = new DelegateCommand(async () => { await patientListService.RefreshAsync(); });
            // Each sort command only assigns Filtering.SortProperty on the service; no reload is
            // started here.
            SortByNameCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.FirstName; });
            SortByIdCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.PatientId; });
            SortByBirthDateCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.BirthDate; });
            SortByUpdateDateCommand = new DelegateCommand(() => { patientListService.Filtering.SortProperty = SortProperty.UpdateDate; });
            // Create is enabled only when no print is running and the account verifier allows
            // creating patients; OperationInProgress raises CanExecuteChanged when it flips.
            CreateCommand = new DelegateCommand(Create, () => !OperationInProgress && AccountVerifierService.CanCreatePatient);
            StartMeasurementCommand = new DelegateCommand<IPatientOverview>(StartMeasurement);
            // The quick print and pin commands take a nullable id, and their handlers do nothing
            // when the binding supplies none.
            QuickPrintReportCommand = new DelegateCommand<int?>(QuickPrintReport);
            SetPinnedPatientCommand = new DelegateCommand<int?>(SetPinnedPatient);

            // The commands on the ticked patients run only while at least one is ticked.
            PinSelectedCommand = new DelegateCommand(PinSelected, () => PatientListService.AreAnySelected);
            UnpinSelectedCommand = new DelegateCommand(UnpinSelected, () => PatientListService.AreAnySelected);
            PrintSelectedListCommand = new DelegateCommand(PrintSelectedList, () => PatientListService.AreAnySelected);
            PrintSelectedReportsCommand = new DelegateCommand(PrintSelectedReports, () => PatientListService.AreAnySelected);

            // When AreAnySelected changes, the four selection commands re-query CanExecute. For
            // example, ticking the first patient turns AreAnySelected from false to true and
            // enables all four buttons; unticking the last one disables them again.
            selectionObserver = new PropertyObserver<IPatientListService>(patientListService)
                .RegisterHandler(service => service.AreAnySelected, service =>
                {
                    PinSelectedCommand.RaiseCanExecuteChanged();
                    UnpinSelectedCommand.RaiseCanExecuteChanged();
                    PrintSelectedListCommand.RaiseCanExecuteChanged();
                    PrintSelectedReportsCommand.RaiseCanExecuteChanged();
                });
        }

        protected override string ViewName => ViewNames.PatientListView;

        /// <summary>
        /// True while a load-more request is outstanding; assigning the current value raises no
        /// change notification.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }

            set
            {
                if (value == isBusy)
                {
                    return;
                }

                isBusy = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// A real change re-evaluates CreateCommand, so Create is greyed out for the duration of a
        /// print.
        /// </summary>
        private bool OperationInProgress
        {
            get
            {
                return operationInProgress;
            }

            set
            {
                if (operationInProgress == value)
                {
                    return;
                }

                operationInProgress = value;
                CreateCommand.RaiseCanExecuteChanged();
            }
        }

        public IPatientListService PatientListService { get; }

        public PatientRecordService PatientRecordService { get; }

        public IAccountVerifierService AccountVerifierService { get; }

        public TortugaIntegrationService TortugaIntegrationService { get; }

        public DelegateCommand LoadMoreCommand { get; }

        public DelegateCommand RefreshCommand { get; }

        public DelegateCommand PinSelectedCommand { get; }

        public DelegateCommand UnpinSelectedCommand { get; }

        public DelegateCommand CreateCommand { get; }

        public DelegateCommand PrintSelectedListCommand { get; }

        public DelegateCommand<IPatientOverview> StartMeasurementCommand { get; }

        public DelegateCommand ClearSearchCommand { get; }

        public DelegateCommand SortByNameCommand { get; }

        public DelegateCommand SortByIdCommand { get; }

        public DelegateCommand SortByBirthDateCommand { get; }

        public DelegateCommand SortByUpdateDateCommand { get; }

        public DelegateCommand<int?> QuickPrintReportCommand { get; }

        public DelegateCommand PrintSelectedReportsCommand { get; }

        public DelegateCommand<int?> SetPinnedPatientCommand { get; }

        private async Task LoadMoreAsync()
        {
            // Wait(0) takes the semaphore at once or fails without blocking, so a second load-more
            // trigger during a running load is ignored rather than queued.
            if (lockObject.Wait(0))
            {
                try
                {
                    IsBusy = true;
                    await PatientListService.LoadMoreAsync();
                }
                finally
                {
                    // Runs even if the service throws, so the busy flag is cleared and the
                    // semaphore is freed for the next request.
                    IsBusy = false;
                    lockObject.Release();
                }
            }
        }

        private void QuickPrintReport(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }

            // Create stays disabled from here until ShowDialog returns.
            OperationInProgress = true;
            var patientRecord = patientStore.Read(id.Value);
            reportService.PrintReports(new[] { patientRecord }, true, false);
            printDialogPresenter.ShowDialog();
            OperationInProgress = false;
        }

        private void SetPinnedPatient(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }

            // Pins a single patient through the store directly, while the selected-patient
            // commands go through the pinning service.
            patientStore.SetPinnedPatient(id.Value);
        }

        private void PrintSelectedReports()
        {
            OperationInProgress = true;
            // Takes the ticked overviews in list order, reads each full record from the store by
            // Id, and materialises the list before printing. For example, with patients 3 and 7
            // ticked, two reads are made and two records are printed.
            var patientRecords = PatientListService.PatientOverviews.Where(overview => overview.IsSelected).Select(overview => overview.Id).Select(id => patientStore.Read(id)).ToList();
            reportService.PrintReports(patientRecords, true, false);
            printDialogPresenter.ShowDialog();
            OperationInProgress = false;
        }

        private void PrintSelectedList()
        {
            OperationInProgress = true;
            // The ticked overviews are passed as a deferred query, so the filter is evaluated when
            // the report service enumerates it.
            var selectedPatients = PatientListService.PatientOverviews.Where(overview => overview.IsSelected);
            reportService.PrintPatientList(selectedPatients);
            printDialogPresenter.ShowDialog();
            OperationInProgress = false;
        }

        /// <summary>
        /// async void because it serves as a command handler. It opens the create dialog and
        /// selects the patient whose int PatientId the dialog returns.
        /// </summary>
        private async void Create()
        {
            var parameters = await dialogPresenter.ShowDialog(ViewNames.CreatePatientView, null);
            // A null result, or a missing or non-int PatientId, ends here without selecting
            // anything.
            if (!(parameters?["PatientId"] is int patientId))
            {
                return;
            }

            var highlightMissingFieldValue = false;
            if (parameters?["HighlightMissingFieldValue"] is bool highlightParameter)
            {
                highlightMissingFieldValue = highlightParameter;
            }

            // EditPatient defaults to the highlight flag, so highlighting alone also opens the
            // editor. Because the branch below tests both flags, an explicit EditPatient=false
            // with highlighting true still edits, while EditPatient=true alone edits without
            // highlighting.
            var editPatient = highlightMissingFieldValue;
            if (parameters?["EditPatient"] is bool editPatientParameter)
            {
                editPatient = editPatientParameter;
            }

            if (editPatient || highlightMissingFieldValue)
            {
                await PatientRecordService.SelectAndEditPatientAsync(patientId, highlightMissingFieldValue);
            }
            else
            {
                await PatientRecordService.SelectPatientAsync(patientId);
            }
        }

        private void UnpinSelected()
        {
            // The pinning service applies the state to all ticked patients; this command is
            // enabled only while at least one is ticked.
            pinningService.SetPinnedStateToSelectedPatients(false);
        }

        private void PinSelected()
        {
            pinningService.SetPinnedStateToSelectedPatients(true);
        }

        private void StartMeasurement(IPatientOverview patientOverview)
        {
            // The returned task is not awaited, so the command returns as soon as the measurement
            // start has been launched.
            TortugaIntegrationService.StartMeasurementAsync(patientOverview, dialogPresenter);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // InitializePatientsAsync is async void, so navigation completes before the list has
            // finished loading.
            InitializePatientsAsync();
        }

        private async void InitializePatientsAsync()
        {
            await PatientListService.RefreshAsync();

            // The GDT state is read from static members of GdtService, and only information type
            // S6302 leads to a preselection.
            if (GdtService.InformationType == GdtInformationType.S6302)
            {
                SelectPatientForTransfer(GdtService.PatientId);
            }
        }

        private void SelectPatientForTransfer(string patientId)
        {
            // Looks first among the already loaded overviews by PatientId string, then falls back
            // to a store query, which covers a patient outside the loaded pages.
            var patient = PatientListService.PatientOverviews.FirstOrDefault(s => s.PatientId.Equals(patientId))
                          ?? patientStore.Query(patientId).FirstOrDefault();

            if (patient == null)
            {
                // Found in neither place: an error dialog names the requested id, and the GDT
                // state is not reset.
                dialogPresenter.ShowGenericDialog(Strings.GdtIntegration_Error_Header, string.Format(Strings.GdtIntegration_Error_PatientNotFound, patientId), string.Empty, Strings.Dialog_Button_Ok);
            }
            else
            {
                // Remove then Insert(0) moves the patient to the top; for a patient that came from
                // the store, Remove finds nothing and only the insert takes effect.
                PatientListService.PatientOverviews.Remove(patient);
                PatientListService.PatientOverviews.Insert(0, patient);
                patient.IsSelected = true;

                // Reset is called only after a successful selection.
                GdtService.Reset();
            }
        }
    }
}

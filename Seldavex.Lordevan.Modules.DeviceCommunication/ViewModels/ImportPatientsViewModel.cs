/*
 * Runs the screen that moves patients and tests from the device into the database. OnNavigatedTo
 * builds an intro text from the device's waiting counts and unlocks the screen. Import then locks
 * it, runs the import service with a progress reporter and two dialog callbacks, and turns the
 * returned results into a header and body. The results field is shared state: Import replaces it,
 * Print turns it into a printable document, and Done clears it before asking the navigation
 * service to refresh the device view. Header and Body are reused for the intro, the error texts
 * and the summary, so whichever step ran last decides what the view shows.
 */
namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Seldavex.Lordevan.PrintDialogInterface;
    using Seldavex.Lordevan.Services.Accounts;
    using Seldavex.Lordevan.Services.Device;
    using Seldavex.Lordevan.Services.Patients;
    using Seldavex.Lordevan.Services.Patients.Import;
    using Seldavex.Lordevan.Services.Print;
    using Seldavex.Lordevan.DataModel;
    using Seldavex.Lordevan.Modules.Dialog;
    using Seldavex.Lordevan.Modules.Patients.ViewModels;
    using Seldavex.Lordevan.Translations.Properties;
    using Seldavex.Lordevan.Utilities;
    using log4net;
    using DRATELIO.Common.WpfPrinting;
    using Prism.Commands;
    using Prism.Regions;

    /// <summary>
    /// View model for pulling patients and tests from the device into the database, asking the user
    /// to settle merge conflicts and missing data, and offering a printable summary.
    /// </summary>
    internal class ImportPatientsViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// The logger is named after the declaring type and shared by all instances;
        /// HandleException writes every failed import here.
        /// </summary>
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is the same object that Done and the connection-loss handler ask to refresh the
        /// device view.
        /// </summary>
        private readonly DeviceViewNavigationService navigationService;
        private readonly ImportService importService;
        private readonly IDialogPresenter dialogPresenter;
        private readonly IPrintDialogPresenter printDialogPresenter;
        private readonly IPrintingService printService;
        private readonly IReportConfigurationService reportConfigurationService;
        private readonly IPatientListService patientListService;
        private bool isExpanded;
        /// <summary>
        /// OnNavigatedTo is the only place that sets this to true, and Import sets it to false.
        /// While it is false, a lost connection does not trigger a refresh.
        /// </summary>
        private bool isUnlocked;
        private bool isImporting;
        private string importStatus;
        private string header;
        private string body;
        private bool isImportComplete;
        private int importProgress;
        /// <summary>
        /// This is null before any import and after Done. It is an empty list while an import runs
        /// or after one fails, and otherwise it holds the service's list. Print checks only for
        /// null, so an empty list still reaches the print document.
        /// </summary>
        private IList<ImportResult> results;
        private bool isSummaryAvailable;

        public ImportPatientsViewModel(IDeviceService deviceService, DeviceViewNavigationService navigationService,
            ImportService importService, IDialogPresenter dialogPresenter, IPrintDialogPresenter printDialogPresenter,
            IPrintingService printingService, IReportConfigurationService reportConfigurationService,
            IAccountVerifierService accountVerifierService, IPatientListService patientListService)
        {
            this.DeviceService = deviceService;
            this.navigationService = navigationService;
            this.importService = importService;
            this.dialogPresenter = dialogPresenter;
            this.printDialogPresenter = printDialogPresenter;
            this.printService = printingService;
            this.reportConfigurationService = reportConfigurationService;
            this.patientListService = patientListService;

            // Import can run only while the current account is allowed to create patients.
            this.ImportCommand = DelegateCommand.FromAsyncHandler(Import, () => accountVerifierService.CanCreatePatient);
            // These four commands have no CanExecute predicate, so they are always enabled. Print
            // guards itself by returning when there are no results.
            this.ExpandCommand = new DelegateCommand(Expand);
            this.DoneCommand = new DelegateCommand(Done);
            this.CollapseCommand = new DelegateCommand(Collapse);
            this.PrintCommand = new DelegateCommand(Print);
        }

        protected override string ViewName => ViewNames.ImportPatientsView;

        /// <summary>
        /// Every property below follows the same pattern: an equal value returns before the field
        /// is written, so the view gets a notification only for a real change.
        /// </summary>
        public bool IsSummaryAvailable
        {
            get => this.isSummaryAvailable;
            set
            {
                if (value == this.isSummaryAvailable)
                {
                    return;
                }

                this.isSummaryAvailable = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsImportComplete
        {
            get => this.isImportComplete;
            set
            {
                if (value == this.isImportComplete)
                {
                    return;
                }

                this.isImportComplete = value;
                this.OnPropertyChanged();
            }
        }

        public string Header
        {
            get => this.header;
            set
            {
                if (value == this.header)
                {
                    return;
                }

                this.header = value;
                this.OnPropertyChanged();
            }
        }

        public string Body
        {
            get => this.body;
            set
            {
                if (value == this.body)
                {
                    return;
                }

                this.body = value;
                this.OnPropertyChanged();
            }
        }

        public string ImportStatus
        {
            get => this.importStatus;
            set
            {
                if (value == this.importStatus)
                {
                    return;
                }

                this.importStatus = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsImporting
        {
            get => this.isImporting;
            set
            {
                if (value == this.isImporting)
                {
                    return;
                }

                this.isImporting = value;
                this.OnPropertyChanged();
            }
        }

        public IDeviceService DeviceService { get; }

        public bool IsUnlocked
        {
            get => this.isUnlocked;
            set
            {
                if (value == this.isUnlocked)
                {
                    return;
                }

                this.isUnlocked = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsExpanded
        {
            get => this.isExpanded;
            set
            {
                if (value == this.isExpanded)
                {
                    return;
                }

                this.isExpanded = value;
                this.OnPropertyChanged();
            }
        }

        public DelegateCommand ImportCommand { get; }

        public DelegateCommand ExpandCommand { get; }

        public DelegateCommand DoneCommand { get; set; }

        public DelegateCommand CollapseCommand { get; }

        public DelegateCommand PrintCommand { get; }

        public int ImportProgress
        {
            get => this.importProgress;
            set
            {
                if (value == this.importProgress)
                {
                    return;
                }

                this.importProgress = value;
                this.OnPropertyChanged();
            }
        }

        private void Print()
        {
            // Nothing to print until an import has produced results; Done clears them again.
            if (this.results == null)
            {
                return;
            }

            // The document gets a single content block, made of the configured report header, the
            // results converted to flow blocks, and the shared footer. It is set before the dialog
            // is shown.
            this.printService.Document.SetContent(new[]
            {
                new Content
                {
                    Header = this.reportConfigurationService.Header,
                    Blocks = FlowDocumentConverters.ToImportSummaryFlowDocument(this.results),
                    Footer = FlowDocumentConverters.Footer,
                },
            });

            this.printDialogPresenter.ShowDialog();
        }

        private void Collapse()
        {
            this.IsExpanded = false;
        }

        private void Done()
        {
            // Collapses the details and drops the results, so Print does nothing afterwards, then
            // asks the navigation service to refresh the device view.
            this.IsExpanded = false;
            this.results = null;
            this.navigationService.RefreshDeviceView();
        }

        private void Expand()
        {
            this.IsExpanded = true;
        }

        private async Task Import()
        {
            // Locking comes first, so a connection loss during the import no longer triggers a
            // refresh. The summary flag is cleared so an earlier summary is not offered while this
            // import runs. The status starts with the saving message and is replaced by the first
            // progress report.
            this.IsUnlocked = false;
            this.IsImporting = true;
            this.IsSummaryAvailable = false;
            this.ImportStatus = Strings.TransferTestsToPC_ProgressMesage_SavingToDatabase;

            // Progress<T> posts ProgressChanged to the context it was created on, so properties
            // set from the handler are updated on the UI thread when this runs there.
            var progress = new Progress<ImportProgressReport>();
            progress.ProgressChanged += (sender, report) =>
            {
                // Each report overwrites the last one, so the status shows the current patient ID
                // and the bar shows the latest percentage.
                this.ImportStatus = report.CurrentPatientId;
                this.ImportProgress = report.PercentComplete;
            };

            // Set to an empty list in advance so Print and the summary never see results from an
            // earlier import if this one fails.
            this.results = new List<ImportResult>();

            try
            {
                // The service may call either callback during the import. Each callback shows a
                // dialog and completes with the user's answer, so the answer becomes part of the
                // returned results.
                this.results = await this.importService.ImportAsync(progress, this.MergeConflictCallback,
                    this.MissingDataCallback);
            }
            catch (UnauthorizedAccessException ex)
            {
                // For an access error, the exception's own message is placed into the
                // export-to-file error text.
                HandleException(ex);

                this.Header = Strings.TransferTestsToPC_Error_Title;
                this.Body = string.Format(Strings.TransferTestsToPC_ExportToFileErrorMessage, ex.Message);

                // Every error path returns early: the screen stays locked, no summary is offered,
                // and HandleException has already marked the import complete.
                return;
            }
            catch (ArgumentNullException ex)
            {
                // The exception's message is not shown here; the filename-not-specified text is
                // put into the same format instead.
                HandleException(ex);

                this.Header = Strings.TransferTestsToPC_Error_Title;
                this.Body = string.Format(Strings.TransferTestsToPC_ExportToFileErrorMessage,
                    Strings.TransferTestsToPC_FilenameNotSpecifiedErrorMessage);

                return;
            }
            catch (Seldavex.Lordevan.Devices.DeviceInterface.DeviceOperationFailedException ex)
            {
                // A failed device operation always shows the same fixed message, whatever the
                // exception says.
                HandleException(ex);

                this.Header = Strings.TransferTestsToPC_Error_Title;
                this.Body = Strings.DeviceOperationFailedException;

                return;
            }
            catch (Exception ex)
            {
                // This catch must stay last, because C# rejects a specific catch placed after a
                // more general one. Here the raw exception message becomes the body.
                HandleException(ex);

                this.Header = Strings.TransferTestsToPC_Error_Title;
                this.Body = ex.Message;

                return;
            }

            // The header shows an error if any single record failed, even when the others were
            // imported.
            this.IsSummaryAvailable = this.results.Any();
            // The counts come from the results. For example, a summary with NewCount 4 and
            // ErrorCount 1 gets the error title, plus a body with the added-patients line and the
            // error line.
            var summary = FlowDocumentConverters.ToImportSummary(this.results);
            this.Header = summary.ErrorCount == 0
                ? Strings.Transfer_Success_Title
                : Strings.TransferTestsToPC_Error_Title;
            // On success, IsImporting is cleared only after the header is chosen, and
            // IsImportComplete is set last, once Body already holds the summary text.
            this.IsImporting = false;
            this.Body = this.ToReadableSummary(summary);
            this.IsImportComplete = true;
        }

        /// <summary>
        /// Called by the import service for each record that conflicts with an existing patient;
        /// the user's choice in the merge dialog decides the outcome.
        /// </summary>
        private async Task<MergeConflictResolutionData> MergeConflictCallback(PatientRecord record,
            List<MergedData> properties)
        {
            // The incoming record and the pre-merged candidates travel under
            // MergeDialogParameters.Key. MergePatientsViewModel reads them there and returns its
            // answer under MergeDialogResult.Key.
            var dialogResult = await this.dialogPresenter
                       .ShowDialog(ViewNames.MergePatientsView,
                           new NavigationParameters
                           {
                               {
                                   MergeDialogParameters.Key, new MergeDialogParameters
                                   {
                                       NewPatientOverview = record,
                                       AutoMergedDataCollection = properties,
                                   }
                               },
                           });

            // If the dialog closes without a result, for example because it was dismissed, the
            // answer is Cancel.
            return (dialogResult[MergeDialogResult.Key]
                       as MergeDialogResult)?.MergeConflictResolutionData
                   ?? new MergeConflictResolutionData() {Resolution = ConflictResolution.Cancel};
        }

        private async Task<MissingDataResolutionData> MissingDataCallback(PatientRecord patient)
        {
            // This follows the same pattern as the merge callback for a record with missing data,
            // using the missing-data view and its own parameter and result keys.
            var dialogResult = await this.dialogPresenter.ShowDialog(ViewNames.MissingDataView, new NavigationParameters
                       {
                           {
                               MissingDataDialogParameters.Key, new MissingDataDialogParameters
                               {
                                   Patient = patient,
                               }
                           },
                       });

            // No result from the missing-data dialog also counts as Cancel.
            return (dialogResult[MissingDataDialogResult.Key]
                       as MissingDataDialogResult)?.MissingDataResolutionData
                   ?? new MissingDataResolutionData {Resolution = ConflictResolution.Cancel};
        }

        /// <summary>
        /// Builds one line for each nonzero count; if all counts are zero the text is empty.
        /// </summary>
        private string ToReadableSummary(ImportSummary summary)
        {
            // Lines follow a fixed order: added, updated, merged, skipped, the error notice, then
            // unassigned tests. For example, NewCount 2 and SkippedCount 1 with all other counts
            // zero give exactly two lines.
            var result = new StringBuilder();

            #region Patients

            if (summary.NewCount > 0)
            {
                result.AppendLine(string.Format(Strings.TransferTestsToPC_Result_NoOfAddedPatients, summary.NewCount));
            }

            if (summary.UpdatedCount > 0)
            {
                result.AppendLine(string.Format(Strings.TransferTestsToPC_Result_NoOfUpdatedPatients,
                    summary.UpdatedCount));
            }

            if (summary.MergedCount > 0)
            {
                result.AppendLine(string.Format(Strings.TransferTestsToPC_Result_NoOfMergedPatients,
                    summary.MergedCount));
            }

            if (summary.SkippedCount > 0)
            {
                result.AppendLine(string.Format(Strings.TransferTestsToPC_Result_NoOfSkippedPatients,
                    summary.SkippedCount));
            }

            // The error line carries no number. It only says that errors occurred, and the summary
            // does not list which records failed.
            if (summary.ErrorCount > 0)
            {
                result.AppendLine(Strings.TransferTestsToPC_Result_Error);
            }

            #endregion Patients

            #region Tests

            // Unassigned tests are counted apart from patients, so their line can appear even when
            // every patient count is zero.
            if (summary.TotalUnassignedTestsTransferredCount > 0)
            {
                result.AppendLine(string.Format(Strings.TransferTestsToPC_Result_NoOfAddedUnassignedTests,
                    summary.TotalUnassignedTestsTransferredCount));
            }

            #endregion Tests

            return result.ToString();
        }

        /// <summary>
        /// Shared by all import error paths: records the error and ends the busy state so the
        /// result can be shown.
        /// </summary>
        private void HandleException(Exception exception)
        {
            // The exception goes to the tracker first and then to the log. IsUnlocked is not
            // touched here, so it stays false as Import left it.
            DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(exception);

            Log.Error(exception);
            this.IsImporting = false;
            this.IsImportComplete = true;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The handler is added on each arrival and removed in OnNavigatedFrom, so these two
            // calls must stay paired.
            base.OnNavigatedTo(navigationContext);
            this.DeviceService.ConnectionLost += this.DeviceServiceOnConnectionLost;

            // The intro replaces any header and body left from an earlier import's summary or
            // error.
            this.Header = Strings.TransferTestsToPC_Intro_Title;

            var bodyBuilder = new StringBuilder();
            // Lines for zero counts are left out; the line inviting the user to start is always
            // added.
            if (this.DeviceService.PatientsAwaitingImportCount > 0)
            {
                bodyBuilder.AppendLine(string.Format(Strings.TransferTestsToPC_Intro_Message_PatientsAwaiting,
                    this.DeviceService.PatientsAwaitingImportCount));
            }

            if (this.DeviceService.UnassignedTestsAwaitingImportCount > 0)
            {
                bodyBuilder.AppendLine(string.Format(Strings.TransferTestsToPC_Intro_Message_UnassignedTestsAwaiting,
                    this.DeviceService.UnassignedTestsAwaitingImportCount));
            }

            bodyBuilder.AppendLine(Strings.TransferTestsToPC_Intro_Message_Initiate);
            this.Body = bodyBuilder.ToString();
            // Unlocking and clearing IsImportComplete return the screen to its ready state.
            // Results are not cleared here, so Print keeps the earlier ones until Done runs or a
            // new Import starts.
            this.IsUnlocked = true;
            this.IsImportComplete = false;
        }

        private void DeviceServiceOnConnectionLost(object sender, EventArgs eventArgs)
        {
            // While an import is running, the view is not refreshed so the outcome stays on
            // screen.
            if (this.IsUnlocked)
            {
                this.navigationService.RefreshDeviceView();
            }
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Removes the handler added in OnNavigatedTo, so a connection loss after leaving does
            // not refresh the device view from this screen.
            this.DeviceService.ConnectionLost -= this.DeviceServiceOnConnectionLost;
            base.OnNavigatedFrom(navigationContext);
        }
    }
}

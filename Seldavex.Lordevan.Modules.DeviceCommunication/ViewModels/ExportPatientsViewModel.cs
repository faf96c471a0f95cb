/*
 * Drives a device panel that sends the patients checked in the shared patient list to the
 * connected device or, when none are checked, offers a pending firmware update. OnNavigatedTo
 * subscribes to device events, unlocks the panel and asks the update service for a firmware
 * update, and OnNavigatedFrom cancels any running export and unsubscribes. Expand fills Header and
 * Body and opens the panel. Export reads each selected record from the patient store on the thread
 * pool and uploads it while reporting Progress and ExportStatus. Closing the panel resets the
 * completion flag and unlocks it. Export, the connection-lost handler and OnNavigatedFrom share
 * one cancellation source, which stops the export loop between patients.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.Updates;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.AutoUpdate.Common.Models;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Seldavex.Lordevan.Atlas;

    internal class ExportPatientsViewModel : NavigationViewModelBase
    {
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private string header;
        private string body;
        private bool isExpanded;
        private bool isExportComplete;
        private bool isUnlocked;
        private bool isExporting;
        private string exportStatus;
        /// <summary>
        /// Replaced by each Export run and null until the first one. The connection-lost handler
        /// and OnNavigatedFrom cancel it, so a cancel only reaches the export started most
        /// recently.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private int progress;
        private bool isUpdateAvailable;
        /// <summary>
        /// Result of the firmware check in OnNavigatedTo. Expand passes it to the update dialog and
        /// the download, and it may be null when the check found nothing.
        /// </summary>
        private UpdateRequestResult firmwareUpdate;
        private readonly DeviceViewNavigationService navigationService;
        private readonly IPatientDataStore patientStore;
        private readonly IAutomaticUpdateService automaticUpdateService;
        private readonly IDialogPresenter dialogPresenter;
        /// <summary>
        /// Held for the view model's lifetime. It raises a change notice for IsBouncing whenever
        /// AreAnySelected changes on the patient list service.
        /// </summary>
        private readonly PropertyObserver<IPatientListService> patientListObserver;

        public ExportPatientsViewModel(IDeviceService deviceService, IPatientListService patientListService,
            DeviceViewNavigationService navigationService, IPatientDataStore patientStore,
            IAutomaticUpdateService automaticUpdateService, IDialogPresenter dialogPresenter)
        {
            this.DeviceService = deviceService;
            this.PatientListService = patientListService;
            this.navigationService = navigationService;
            this.patientStore = patientStore;
            this.automaticUpdateService = automaticUpdateService;
            this.dialogPresenter = dialogPresenter;

            this.ExpandCommand = new DelegateCommand(this.Expand);
            // Export and PrepareDeviceForUpgrade return Task, so they are wrapped with
            // FromAsyncHandler. Expand and Collapse go through the plain constructor.
            this.ExportCommand = DelegateCommand.FromAsyncHandler(this.Export);
            this.CollapseCommand = new DelegateCommand(this.Collapse);
            this.SoftDisconnectCommand = DelegateCommand.FromAsyncHandler(this.PrepareDeviceForUpgrade);

            // The device bounces while patients are selected to be sent to it, or an update waits.
            this.patientListObserver = new PropertyObserver<IPatientListService>(patientListService)
                .RegisterHandler(service => service.AreAnySelected, service => this.OnPropertyChanged(nameof(this.IsBouncing)));
        }

        protected override string ViewName => ViewNames.ExportPatientsView;

        public IDeviceService DeviceService { get; }

        public IPatientListService PatientListService { get; }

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

        public int Progress
        {
            get => this.progress;
            set
            {
                if (value == this.progress)
                {
                    return;
                }

                this.progress = value;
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

        public string ExportStatus
        {
            get => this.exportStatus;
            set
            {
                if (value == this.exportStatus)
                {
                    return;
                }

                this.exportStatus = value;
                this.OnPropertyChanged();
            }
        }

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

        public bool IsExporting
        {
            get => this.isExporting;
            set
            {
                if (value == this.isExporting)
                {
                    return;
                }

                this.isExporting = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsExportComplete
        {
            get => this.isExportComplete;
            set
            {
                if (value == this.isExportComplete)
                {
                    return;
                }

                this.isExportComplete = value;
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

                if (this.isExpanded)
                {
                    return;
                }

                // Only on collapse: the completion view is cleared and the panel is unlocked for
                // the next run. If the connection was lost while the panel was locked,
                // DeviceServiceOnConnectionLost skipped the refresh, so the device view is
                // refreshed here whenever the device is no longer connected.
                this.IsExportComplete = false;
                this.IsUnlocked = true;

                if (!this.DeviceService.IsConnected)
                {
                    this.navigationService.RefreshDeviceView();
                }
            }
        }

        public bool IsUpdateAvailable
        {
            get => this.isUpdateAvailable;
            set
            {
                if (value == this.isUpdateAvailable)
                {
                    return;
                }

                this.isUpdateAvailable = value;
                this.OnPropertyChanged();
                // IsBouncing also follows update availability, so a change in it is announced
                // for IsBouncing too.
                this.OnPropertyChanged(nameof(this.IsBouncing));
            }
        }

        /// <summary>
        /// Computed with no backing field. Change notices come from the patient-list observer and
        /// from the IsUpdateAvailable setter.
        /// </summary>
        public bool IsBouncing => this.PatientListService.AreAnySelected || this.IsUpdateAvailable;

        public DelegateCommand ExpandCommand { get; }

        public DelegateCommand ExportCommand { get; }

        public DelegateCommand CollapseCommand { get; }

        public DelegateCommand SoftDisconnectCommand { get; }

        private void Collapse()
        {
            this.IsExpanded = false;
        }

        private async Task Export()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            this.IsUnlocked = false;
            this.IsExporting = true;

            // The selection is copied to a list once. The loop therefore works on the patients
            // selected when the export started, and the success message reports that same count.
            var selectedOverviews = this.PatientListService.PatientOverviews
                                                           .Where(overview => overview.IsSelected)
                                                           .ToList();
            var count = 0;
            var totalCount = selectedOverviews.Count;

            try
            {
                foreach (var selectedOverview in selectedOverviews)
                {
                    // Checked once per patient, before its read. A cancel causes a return that
                    // still runs finally, so the panel shows as complete with no success text, and
                    // Body keeps whatever the connection-lost handler wrote.
                    if (this.cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    count++;
                    this.ExportStatus = string.Format(Strings.TransferPatientsToDevice_ProgressMessage_LoadingIdFromDatabase,
                        selectedOverview.PatientId);
                    // Progress is set as each patient starts, not when it finishes. With 4
                    // patients it reads 25, 50, 75 and 100. Multiplying before dividing keeps
                    // integer division from giving 0 (1 * 100 / 4 = 25). With nothing selected the
                    // loop never runs, so there is no division by zero.
                    this.Progress = (count * 100) / totalCount;

                    // The read runs on the thread pool. The token only prevents the task from
                    // starting if cancellation was already requested; it does not interrupt a read
                    // in progress.
                    var patientRecord = await Task.Run(() => this.patientStore.Read(selectedOverview.Id),
                        this.cancellationTokenSource.Token);

                    // Each record goes up as its own one-element array, and each upload is awaited
                    // before the next record is read.
                    await this.DeviceService.UploadPatientsAsync(new[] {patientRecord});
                }

                // Reached only when the loop finishes without cancellation or an exception. It
                // records the device family, name, firmware version and the number of patients
                // sent.
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackEvent(
                    category: "UPLOAD",
                    action: $"{this.DeviceService.Family}",
                    label: "Patients",
                    value: selectedOverviews.Count,
                    bypassCheck: false,
                    properties: new List<Tuple<string, string>> { Tuple.Create("DeviceName", DeviceService.Name), Tuple.Create("FirmwareVersion", DeviceService.FirmwareVersion) }
                );

                this.ExportStatus = Strings.TransferPatientsToDevice_ProgressMessage_Transferring;
                this.Header = Strings.Transfer_Success_Title;
                this.Body = string.Format(Strings.TransferPatientsToDevice_Success_Message, selectedOverviews.Count);
                // IsUnlocked becomes true only on success. After any exception or cancel the panel
                // stays locked until it is collapsed, which unlocks it through the IsExpanded
                // setter.
                this.IsUnlocked = true;
            }
            catch (OverflowException ex)
            {
                // Overflow and out-of-memory both show the device-full message. Unlike the last
                // two handlers, these are tracked but not logged.
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(ex);

                this.Header = Strings.TransferPatientsToDevice_Error_Title;
                this.Body = Strings.TransferPatientsToDevice_Error_DeviceIsFullMessage;
            }
            catch (OutOfMemoryException ex)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(ex);

                this.Header = Strings.TransferPatientsToDevice_Error_Title;
                this.Body = Strings.TransferPatientsToDevice_Error_DeviceIsFullMessage;
            }
            catch (Seldavex.Lordevan.Devices.DeviceInterface.DeviceOperationFailedException ex)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(ex);

                Log.Error(ex);

                this.Header = Strings.TransferPatientsToDevice_Error_Title;
                this.Body = Strings.DeviceOperationFailedException;
            }
            catch (Exception e)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(e);

                Log.Error(e);

                this.Header = Strings.TransferPatientsToDevice_Error_Title;
                // Any other failure shows the exception's own message as the body.
                this.Body = e.Message;
            }
            finally
            {
                // Runs after success, after every exception handler and after the early return on
                // cancel, so the panel always leaves the exporting state and shows its completion
                // view.
                this.IsExporting = false;
                this.IsExportComplete = true;
            }
        }

        /// <summary>
        /// With patients selected, it only shows intro text with the selected count and opens the
        /// panel; the transfer itself starts later through ExportCommand. Otherwise it never opens
        /// the panel and only offers the firmware update when one was found.
        /// </summary>
        private async void Expand()
        {
            if (this.PatientListService.AreAnySelected)
            {
                this.Header = Strings.TransferPatientsToDevice_Intro_Title;
                this.Body = string.Format(Strings.TransferPatientsToDevice_Intro_Message,
                    this.PatientListService.NumberOfSelectedOverviews);

                this.IsExpanded = true;
            }
            else
            {
                var downloadUpgrade = this.IsUpdateAvailable;
                if (downloadUpgrade)
                {
                    // The download goes ahead only if the dialog returns Ok. Any other result sets
                    // downloadUpgrade to false.
                    downloadUpgrade =
                        await this.dialogPresenter.ShowUpdateInformationDialog(firmwareUpdate) ==
                        GenericDialogResult.Ok;
                }

                if (downloadUpgrade)
                {
                    // Callback handed to the update service. When invoked, it soft-disconnects the
                    // device, and the device view is refreshed when the device service raises
                    // SoftDisconnected.
                    async void RequestTransfer()
                    {
                        await this.PrepareDeviceForUpgrade();
                    }

                    this.automaticUpdateService.DownloadAndStartFirmwareUpdate(this.firmwareUpdate,
                        this.dialogPresenter, RequestTransfer);
                }
            }
        }

        private async Task PrepareDeviceForUpgrade()
        {
            await this.DeviceService.SoftDisconnectAsync();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            this.DeviceService.ConnectionLost += this.DeviceServiceOnConnectionLost;
            this.DeviceService.SoftDisconnected += this.DeviceServiceOnSoftDisconnected;

            this.IsUnlocked = true;

            // Version.Parse throws on a null or malformed firmware version string. The same
            // soft-disconnect callback used by Expand is handed to the check.
            this.firmwareUpdate = this.automaticUpdateService.CheckForFirmwareUpdate(this.DeviceService.Name, Version.Parse(this.DeviceService.FirmwareVersion),
                this.DeviceService.SerialNumber, this.dialogPresenter, RequestTransfer);

            // A local function can be used before its declaration, so the call above can already
            // pass it.
            async void RequestTransfer() => await this.PrepareDeviceForUpgrade();

            // A null result from the check counts as no update, which also clears IsBouncing
            // unless patients are selected.
            this.IsUpdateAvailable = this.firmwareUpdate?.UpdateAvailable ?? false;
        }

        /// <summary>
        /// Stops a running export at its next patient and replaces the body text. The device view
        /// is refreshed only while the panel is unlocked; when it is locked, the refresh waits for
        /// the collapse in the IsExpanded setter.
        /// </summary>
        private void DeviceServiceOnConnectionLost(object sender, EventArgs eventArgs)
        {
            this.Body = Strings.ExportPatients_ErrorMessage_DeviceConnectionLost;
            this.cancellationTokenSource?.Cancel();

            if (this.IsUnlocked)
            {
                this.navigationService.RefreshDeviceView();
            }
        }

        private void DeviceServiceOnSoftDisconnected(object sender, EventArgs eventArgs)
        {
            this.navigationService.RefreshDeviceView();
        }

        /// <summary>
        /// Cancelling first stops a running export at its next patient. The handlers are detached
        /// to match the subscriptions in OnNavigatedTo, so repeated navigation does not stack them.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            this.cancellationTokenSource?.Cancel();
            this.DeviceService.ConnectionLost -= this.DeviceServiceOnConnectionLost;
            this.DeviceService.SoftDisconnected -= this.DeviceServiceOnSoftDisconnected;
            base.OnNavigatedFrom(navigationContext);
        }
    }
}

/*
 * Drives the test list screen: date range, sort and exclusion filters feed a search on the test
 * list service, further pages load on demand, and the current matches can be exported to a file
 * and optionally uploaded. Searches, page loads and the total count all run on worker threads
 * behind one single-slot semaphore and set IsBusy, which re-evaluates whether Search and Export
 * are available. Navigating here disables device updates, clears the dates, counts all tests and
 * then searches. Export shows a save dialog and runs ExportingView as a dialog, then either
 * reports an error or offers an upload and refreshes the results.
 */
using log4net;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Upload;
using Prism.Mvvm;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Tests.ViewModels
{
    class MainViewModel : NavigationViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger("Seldavex.Lordevan.Modules.Tests.ViewModels.MainViewModel");
        protected override string ViewName => ViewNames.MainView;
        /// <summary>
        /// Restored in the constructor and stored at the start of every search.
        /// </summary>
        private readonly IPersistent<TestSearchParameters> persistentParameters;
        private readonly IDialogPresenter dialogPresenter;
        private readonly IDeviceService deviceService;
        private readonly UploadServiceProvider uploadServiceProvider;

        private DateTime? fromDate;
        private DateTime? toDate;
        private bool areIncompletesExcluded;
        private SortExportProperty sortProperty;
        private int totalTestCount;
        private bool areExportedExcluded;
        /// <summary>
        /// Guards async sections; unlike a Monitor it is not reentrant, so a second operation
        /// started on the UI thread while the first awaits does not get in.
        /// </summary>
        private readonly SemaphoreSlim lockObject = new SemaphoreSlim(1, 1);
        private readonly FileFormatProvider fileFormatProvider;
        /// <summary>
        /// True while a lock holder runs; it feeds the CanExecute of both Search and Export.
        /// </summary>
        private bool isBusy;

        public MainViewModel(ITestListService testListService, IPersistent<TestSearchParameters> persistentParameters, IDialogPresenter dialogPresenter, IDeviceService deviceService, ManualExportService manualExportService, UploadServiceProvider uploadServiceProvider, FileFormatProvider fileFormatProvider)
        {
            this.persistentParameters = persistentParameters;
            this.dialogPresenter = dialogPresenter;
            this.deviceService = deviceService;
            this.uploadServiceProvider = uploadServiceProvider;
            this.fileFormatProvider = fileFormatProvider;
            ManualExportService = manualExportService;
            TestListService = testListService;

            // Search and Export are disabled while busy; LoadMore has no CanExecute and relies on
            // the lock instead.
            SearchCommand = DelegateCommand.FromAsyncHandler(SearchAsync, () => !IsBusy);
            LoadMoreCommand = DelegateCommand.FromAsyncHandler(LoadMoreAsync);
            ExportCommand = DelegateCommand.FromAsyncHandler(Export, () => !IsBusy && TestListService.MatchingTestsCount > 0);
            // A failed restore is ignored, leaving the sort at its enum default and both exclusion
            // flags false.
            try
            {
                var parameters = persistentParameters.Restore();
                SortProperty = parameters.SortBy;
                AreIncompletesExcluded = parameters.AreIncompletesExcluded;
                AreExportedExcluded = parameters.AreExportedExcluded;
            }
            catch (PersistentFailedException)
            {
            }
        }

        public ManualExportService ManualExportService { get; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (value == isBusy)
                {
                    return;
                }

                isBusy = value;
                OnPropertyChanged();
                // Both commands test IsBusy in CanExecute, so their bound controls re-query
                // whenever it flips.
                SearchCommand.RaiseCanExecuteChanged();
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? FromDate
        {
            get => fromDate;
            set
            {
                // Equals on the nullable compares values and treats two nulls as equal, which ends
                // the re-entry started by EnsureDateRange below.
                if (value.Equals(fromDate))
                {
                    return;
                }

                fromDate = value;
                // EnsureDateRange writes back through both setters: a value it leaves unchanged
                // returns at the Equals check, while a changed one re-enters this setter.
                // OnPropertyChanged comes afterwards, so listeners get the adjusted date.
                EnsureDateRange();
                OnPropertyChanged();
            }
        }

        public DateTime? ToDate
        {
            get => toDate;
            set
            {
                if (value.Equals(toDate))
                {
                    return;
                }

                toDate = value;
                // Same write-back as in FromDate; the range is rechecked after either end changes.
                EnsureDateRange();
                OnPropertyChanged();
            }
        }

        public bool AreIncompletesExcluded
        {
            get => areIncompletesExcluded;
            set
            {
                if (value == areIncompletesExcluded)
                {
                    return;
                }

                areIncompletesExcluded = value;
                OnPropertyChanged();
            }
        }

        public bool AreExportedExcluded
        {
            get => areExportedExcluded;
            set
            {
                if (value == areExportedExcluded)
                {
                    return;
                }

                areExportedExcluded = value;
                OnPropertyChanged();
            }
        }

        public SortExportProperty SortProperty
        {
            get => sortProperty;
            set
            {
                if (value == sortProperty)
                {
                    return;
                }

                sortProperty = value;
                OnPropertyChanged();
            }
        }

        public int TotalTestCount
        {
            get => totalTestCount;
            // Only the count task in UpdateTotalTestCountAsync assigns it, and it does so from a
            // worker thread.
            private set
            {
                if (value == totalTestCount)
                {
                    return;
                }

                totalTestCount = value;
                OnPropertyChanged();
            }
        }

        public ITestListService TestListService { get; }

        public DelegateCommand SearchCommand { get; }

        public DelegateCommand LoadMoreCommand { get; }

        public DelegateCommand ExportCommand { get; }

        /// <summary>
        /// Warns first above 500 matches: for example, 620 matches shows a header with 620 and a
        /// body naming 500. A Cancelled result aborts before any file dialog.
        /// </summary>
        private async Task Export()
        {
            if (TestListService.MatchingTestsCount > 500)
            {
                if (await dialogPresenter.ShowGenericDialog(string.Format(Strings.ExportTests_TooManyTestsSelectedWarningDialog_Header, TestListService.MatchingTestsCount), string.Format(Strings.ExportTests_TooManyTestsSelectedWarningDialog_Body, 500), Strings.Common_Cancel, Strings.Dialog_Button_Ok) ==
                    GenericDialogResult.Cancelled)
                {
                    return;
                }
            }

            // The index is passed by ref, so the filter the save dialog ends on comes back in
            // index and is mapped to the export format below.
            var index = fileFormatProvider.GetExportFileFormatsFilterIndex(ManualExportService.Format);
            var filename = dialogPresenter.ShowSaveFileDialog(ManualExportService.Extension, ManualExportService.FileName, fileFormatProvider.GetExportFileFormatsFilter(ManualExportService.EncryptExportFile), ref index, initialDirectory: ManualExportService.Directory);
            // A null or empty name ends the export before ApplyChanges is called.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            var format = fileFormatProvider.GetExportFileFormatFromFilterIndex(index);
            ManualExportService.ApplyChanges(format, filename);
            // These keys must match the ones ExportingViewModel.OnNavigatedTo reads; Format must
            // be a FileFormat or that view throws.
            var navigationParameters = new NavigationParameters
            {
                { "Filename", filename },
                { "Format", format },
                { "EncryptExportFile", ManualExportService.EncryptExportFile },
                { "AreIncompleteTestsExcluded", AreIncompletesExcluded }
            };
            // The returned parameters are checked for the Exception and ExportUploadFileName keys
            // that ExportingViewModel puts into its Result.
            var result = await dialogPresenter.ShowDialog(ViewNames.ExportingView, navigationParameters);
            // result is null if the dialog closed without one, for example cancelled; then no upload
            // is offered.
            if (result?["Exception"] is Exception exc)
            {
                await dialogPresenter.ShowGenericDialog(Strings.ExportTests_ExportError_DialogTitle, exc.Message, string.Empty, Strings.Dialog_Button_Ok);
            }
            else
            {
                if (result != null)
                {
                    await UploadFileAsync(result["ExportUploadFileName"] as string, format, ManualExportService.EncryptExportFile);
                }

                // The refresh goes through SearchCommand, so it takes the same lock and is skipped
                // if another operation holds it; it does not run after an export error.
                await SearchCommand.Execute();
            }
        }

        private async Task UploadFileAsync(string filename, FileFormat exportFormat, bool isEncrypted)
        {
            // The upload service is fetched on each call and can decline through
            // ValidateManualUploadConditions before the user is asked anything.
            var uploadService = uploadServiceProvider.Get();

            if (!uploadService.ValidateManualUploadConditions(exportFormat, isEncrypted))
            {
                return;
            }

            var trackingProperties = new List<Tuple<string, string>>
            {
                new Tuple<string, string>("Target", $"{uploadService.UploadTarget}"),
                new Tuple<string, string>("AfterSuccessfulUploadAction", $"{uploadService.AfterSuccessfulUploadAction}"),
                new Tuple<string, string>("Trigger", "Manual test export"),
                new Tuple<string, string>("Format", $"{exportFormat}"),
                new Tuple<string, string>("Encrypted", isEncrypted ? "Yes" : "No")                
            };
            // Declining is tracked with the same properties as an upload, but labelled User
            // declined.
            if (await dialogPresenter.ShowGenericDialog(Strings.UploadFileDialog_Header, Strings.UploadFileDialog_Body, Strings.No, Strings.Yes) == GenericDialogResult.Cancelled)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackEvent("FTPUPLOAD", "Manual", "User declined", null, false, trackingProperties);
                return;
            }
            
            await dialogPresenter.ShowUploadFileDialog(filename);
            var encryptedText = isEncrypted ? "Encrypted " : "";
                // Tracked once the upload dialog returns, whatever its outcome, since its result
                // is not inspected.
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackEvent("FTPUPLOAD", "Manual", $"{encryptedText}{exportFormat}", null, false, trackingProperties);
        }

        private async Task LoadMoreAsync()
        {
            // Wait(0) makes a click ignored while another operation holds the lock, rather than
            // queued.
            if (lockObject.Wait(0))
            {
                try
                {
                    // IsBusy disables Search and Export while pages load; LoadMore itself is
                    // guarded only by the lock.
                    IsBusy = true;
                    await Task.Run(() => TestListService.LoadMore());
                }
                finally
                {
                    IsBusy = false;
                    lockObject.Release();
                }
            }
        }

        /// <summary>
        /// async void from navigation; it waits without blocking the UI thread while a search or
        /// load still holds the lock, and shows a failed count as an error dialog.
        /// </summary>
        private async void UpdateTotalTestCountAsync()
        {
            await lockObject.WaitAsync();
            try
            {
                IsBusy = true;
                // TotalTestCount is assigned on the worker thread while the lock is held.
                await Task.Run(() => TotalTestCount = TestListService.GetTotalTestCount());
            }
            catch (Exception exception)
            {
                await dialogPresenter.ShowGenericDialog(Strings.ExportTests_ExportError_DialogTitle, exception.Message, string.Empty, Strings.Dialog_Button_Ok);
            }
            finally
            {
                IsBusy = false;
                lockObject.Release();
            }

            // Runs after the lock is released; SearchAsync would skip if the lock were still
            // held.
            await SearchAsync();
        }

        private async Task SearchAsync()
        {
            // As with LoadMore, a search requested while the lock is held is dropped, not queued.
            if (lockObject.Wait(0))
            {
                try
                {
                    IsBusy = true;
                    await Task.Run(Search);
                }
                catch (Exception exception)
                {
                    await dialogPresenter.ShowGenericDialog(Strings.ExportTests_ExportError_DialogTitle, exception.Message, string.Empty, Strings.Dialog_Button_Ok);
                }
                finally
                {
                    // The search can change MatchingTestsCount, which ExportCommand's CanExecute
                    // depends on.
                    ExportCommand.RaiseCanExecuteChanged();
                    IsBusy = false;
                    lockObject.Release();
                }
            }
        }

        private void Search()
        {
            try
            {
                // Only the sort and the two flags are stored; the dates are not, and OnNavigatedTo
                // clears them anyway.
                persistentParameters.Store(new TestSearchParameters
                {
                    AreIncompletesExcluded = AreIncompletesExcluded, SortBy = SortProperty, AreExportedExcluded = AreExportedExcluded
                });
            }
            catch (PersistentFailedException exc)
            {
                // A failed store is logged and tracked but does not stop the search.
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(exc, false);
                Log.Error(exc);
            }

            // Runs on a worker thread through SearchAsync, whose catch shows any exception from
            // here in a dialog.
            TestListService.Search(FromDate, ToDate, SortProperty, AreIncompletesExcluded, AreExportedExcluded);
        }

        private void EnsureDateRange()
        {
            // Item1 and Item2 go back through the public setters, so each raises change
            // notification and rechecks the range.
            var dateRange = DateTimeUtils.EnsureDateRange(fromDate, toDate);
            FromDate = dateRange.Item1;
            ToDate = dateRange.Item2;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            deviceService.IsUpdateEnabled = false;
            // The dates are cleared on every arrival, so each visit searches with null dates.
            FromDate = null;
            ToDate = null;
            // Fire-and-forget: the count waits for the lock, then starts the search that fills the
            // list.
            UpdateTotalTestCountAsync();
        }
    }
}

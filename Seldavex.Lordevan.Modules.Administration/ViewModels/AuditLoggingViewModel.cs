/*
 * Searches audit log entries by patient and test filters, date range and sort order, loading them
 * a page at a time into a collection bound to the view, and exports them to a CSV file through a
 * dialog, with an option to delete the exported entries afterwards. Commands lead either to
 * SearchAsync, which clears the list and starts again at page 0, or to LoadMoreAsync, which moves
 * to the next page. Both then call SearchLogs, which queries the service on a thread-pool thread
 * and appends the results under lockObject. IsBusy is the shared guard: each entry point returns
 * early while it is set, and it also gates the Search and Export commands. Navigating to the view
 * starts a fresh search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Data;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class AuditLoggingViewModel : NavigationViewModelBase
    {
        private readonly IAuditLogService auditLogService;
        private readonly IDialogPresenter dialogPresenter;

        /// <summary>
        /// Shared with WPF through EnableCollectionSynchronization, so the bound collection can be
        /// changed from the background thread in SearchLogs; every Clear and AddRange on it takes
        /// this lock.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Entries per request; the offset sent to the service is Page * PageSize, so Page 2 skips
        /// 200 entries and asks for the next 100.
        /// </summary>
        private const int PageSize = 100;

        private bool isBusy;
        private long matchingLogCount;

        private string patientId;
        private string testId;
        private bool includePatientChanges;
        private bool includeTestChanges;
        private DateTime? minDateTime;
        private DateTime? maxDateTime;
        private AuditLogSortProperty sortProperty;
        private SortOrder sortOrder;

        public AuditLoggingViewModel(IAuditLogService auditLogService, IDialogPresenter dialogPresenter)
        {
            this.auditLogService = auditLogService;
            this.dialogPresenter = dialogPresenter;

            AuditLogInformation = new ObservableCollection<AuditLogInformation>();
            // Required because SearchLogs adds entries from a thread-pool thread; the binding
            // engine reads the collection under the same lock.
            BindingOperations.EnableCollectionSynchronization(AuditLogInformation, lockObject);

            SearchCommand = DelegateCommand.FromAsyncHandler(SearchAsync, () => CanSearch);
            LoadMoreCommand = DelegateCommand.FromAsyncHandler(LoadMoreAsync);
            ClearCommand = new DelegateCommand(ClearAsync);
            SortByCreateDateCommand = new DelegateCommand(() => SortSearch(AuditLogSortProperty.CreatedDateTime));
            SortByEntityCommand = new DelegateCommand(() => SortSearch(AuditLogSortProperty.Entity));
            SortByPatientIdCommand = new DelegateCommand(() => SortSearch(AuditLogSortProperty.PatientId));
            SortByTestIdCommand = new DelegateCommand(() => SortSearch(AuditLogSortProperty.TestId));
            SortByUserCommand = new DelegateCommand(() => SortSearch(AuditLogSortProperty.User));
            SortByLabelCommand = new DelegateCommand(() => SortSearch(AuditLogSortProperty.ChangeSet));
            // Enabled only when idle and the list is non-empty; the IsBusy setter and SearchLogs
            // raise CanExecuteChanged so this predicate is checked again.
            ExportCommand = DelegateCommand.FromAsyncHandler(Export, () => !IsBusy && HasAuditLogInformation);

            // Set through the properties so change notifications fire; the sort defaults list the
            // newest entries first.
            IncludePatientChanges = true;
            IncludeTestChanges = true;
            SortProperty = AuditLogSortProperty.CreatedDateTime;
            SortOrder = SortOrder.Descending;
        }

        protected override string ViewName => ViewNames.AuditLoggingView;

        public DelegateCommand SearchCommand { get; }
        public DelegateCommand LoadMoreCommand { get; }
        public DelegateCommand ClearCommand { get; }
        public DelegateCommand SortByCreateDateCommand { get; }
        public DelegateCommand SortByEntityCommand { get; }
        public DelegateCommand SortByPatientIdCommand { get; }
        public DelegateCommand SortByTestIdCommand { get; }
        public DelegateCommand SortByUserCommand { get; }
        public DelegateCommand SortByLabelCommand { get; }
        public DelegateCommand ExportCommand { get; }

        /// <summary>
        /// At least one of the two include flags must be on; both flag setters and IsBusy raise
        /// SearchCommand's CanExecuteChanged so the button follows this value.
        /// </summary>
        public bool CanSearch => !IsBusy && (IncludePatientChanges || IncludeTestChanges);

        public AuditLogSortProperty SortProperty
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

        public SortOrder SortOrder
        {
            get => sortOrder;
            set
            {
                if (value == sortOrder)
                {
                    return;
                }

                sortOrder = value;
                OnPropertyChanged();
            }
        }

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
                // Both command predicates read IsBusy, so they must be checked again on every
                // change.
                SearchCommand.RaiseCanExecuteChanged();
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public long MatchingLogCount
        {
            get => matchingLogCount;
            set
            {
                if (value == matchingLogCount)
                {
                    return;
                }

                matchingLogCount = value;
                OnPropertyChanged();
            }
        }

        public string PatientId
        {
            get => patientId;
            set
            {
                if (value == patientId)
                {
                    return;
                }

                patientId = value;
                OnPropertyChanged();
            }
        }

        public string TestId
        {
            // While test changes are excluded this returns empty, so a typed test id is kept but
            // not sent to the service, the export dialog or tracking until the flag is turned back
            // on.
            get => IncludeTestChanges ? testId : string.Empty;
            set
            {
                if (value == testId)
                {
                    return;
                }

                testId = value;
                OnPropertyChanged();
            }
        }

        public bool IncludePatientChanges
        {
            get => includePatientChanges;
            set
            {
                if (value == includePatientChanges)
                {
                    return;
                }

                includePatientChanges = value;
                OnPropertyChanged();
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IncludeTestChanges
        {
            get => includeTestChanges;
            set
            {
                if (value == includeTestChanges)
                {
                    return;
                }

                includeTestChanges = value;
                OnPropertyChanged();
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? MinDateTime
        {
            get => minDateTime;
            set
            {
                if (value == minDateTime)
                {
                    return;
                }

                minDateTime = value;
                OnPropertyChanged();
            }
        }

        public DateTime? MaxDateTime
        {
            get => maxDateTime;
            set
            {
                if (value == maxDateTime)
                {
                    return;
                }

                maxDateTime = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<AuditLogInformation> AuditLogInformation { get; }

        /// <summary>
        /// Computed from the list and not notified on its own; SearchLogs raises its change after
        /// adding entries.
        /// </summary>
        public bool HasAuditLogInformation => AuditLogInformation.Any();

        /// <summary>
        /// Zero-based page index; SearchAsync resets it to 0 and LoadMoreAsync increments it.
        /// </summary>
        public int Page { get; private set; }

        /// <summary>
        /// Builds a new list on each read, so callers can append to it freely; it records only
        /// whether each filter is set (Yes/No), never the filter values themselves.
        /// </summary>
        private List<Tuple<string, string>> TrackingProperties => new List<Tuple<string, string>>
        {
            new Tuple<string, string>(nameof(IncludePatientChanges), IncludePatientChanges ? "Yes" : "No"),
            new Tuple<string, string>(nameof(IncludeTestChanges), IncludeTestChanges ? "Yes" : "No"),
            new Tuple<string, string>("PatientIdFilter", string.IsNullOrEmpty(PatientId) ? "No" : "Yes"),
            new Tuple<string, string>("TestIdFilter", string.IsNullOrEmpty(TestId) ? "No" : "Yes"),
            new Tuple<string, string>("MinDateTimeFilter", MinDateTime.HasValue ? "Yes" : "No"),
            new Tuple<string, string>("MaxDateTimeFilter", MaxDateTime.HasValue ? "Yes" : "No")
        };

        /// <summary>
        /// async void because DelegateCommand takes an Action. It does nothing while busy, so
        /// filters cannot change under a running query. Otherwise it restores the default filters
        /// and searches again.
        /// </summary>
        private async void ClearAsync()
        {
            if (IsBusy)
            {
                return;
            }

            PatientId = string.Empty;
            TestId = string.Empty;
            MinDateTime = null;
            MaxDateTime = null;
            IncludePatientChanges = true;
            IncludeTestChanges = true;

            await SearchAsync();
        }

        private async void SortSearch(AuditLogSortProperty newSortProperty)
        {
            // A search still running would race the new one, so the click is dropped.
            if (IsBusy)
            {
                return;
            }

            // Clicking the current sort column flips the direction, while another column keeps the
            // current direction. Example: sorted by User descending, clicking User gives
            // ascending; clicking TestId next sorts TestId ascending.
            if (SortProperty == newSortProperty)
            {
                SortOrder = SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }

            SortProperty = newSortProperty;
            await SearchAsync();
        }

        private async Task SearchAsync()
        {
            if (IsBusy)
            {
                return;
            }

            // Page is reset and the list cleared before the query, so results start again at
            // offset 0 rather than being appended to the old ones.
            Page = 0;
            lock (lockObject)
            {
                AuditLogInformation.Clear();
            }
            await SearchLogs();
        }

        private async Task LoadMoreAsync()
        {
            // Equal counts mean every matching entry is already loaded; while busy the page
            // being read is not yet in the list.
            if (IsBusy || AuditLogInformation.Count == MatchingLogCount)
            {
                // No more.
                return;
            }

            // Example: 100 of 250 matches loaded, Page goes from 0 to 1 and the next query skips
            // 100 entries.
            Page++;
            await SearchLogs();
        }

        private async Task SearchLogs()
        {
            // Set on the calling thread before Task.Run and cleared only after tracking, so every
            // guard sees the view as busy for the whole query.
            IsBusy = true;
            await Task.Run(() =>
            {
                // The count and the page are two separate queries with the same filters;
                // LoadMoreAsync compares this count with the loaded entries to detect the end.
                MatchingLogCount = auditLogService.GetPatientLogCount(IncludePatientChanges, IncludeTestChanges, PatientId, TestId, MinDateTime, MaxDateTime);
                var logs = auditLogService.GetPatientLogs(IncludePatientChanges, IncludeTestChanges, PatientId, TestId, MinDateTime, MaxDateTime, SortProperty, SortOrder, Page * PageSize, PageSize);
                lock (lockObject)
                {
                    AuditLogInformation.AddRange(logs);
                }
                // Raised from the background thread, since the list changed there.
                OnPropertyChanged(nameof(HasAuditLogInformation));
                ExportCommand.RaiseCanExecuteChanged();
            });

            // Tracking runs after the load so that Page and MatchingLogCount reflect this query.
            var properties = TrackingProperties;
            properties.AddRange(new List<Tuple<string, string>>
            {
                new Tuple<string, string>(nameof(SortProperty), $"{SortProperty}"),
                new Tuple<string, string>(nameof(SortOrder), $"{SortOrder}"),
                new Tuple<string, string>("Page", $"{Page}"),
                new Tuple<string, string>(nameof(MatchingLogCount), $"{MatchingLogCount}")
            });
            Tracker.Instance.TrackEvent("SEARCH", "Auditlog", properties: properties);
            IsBusy = false;
        }

        private async Task Export()
        {
            if (IsBusy || !HasAuditLogInformation)
            {
                return;
            }

            var filterIndex = 0;
            var fileName = dialogPresenter.ShowSaveFileDialog(
                ".csv",
                Strings.AuditLoggingView_Export_DefaultFileName,
                FileFormatProvider.GetFileFormatFilter(FileFormat.Csv),
                ref filterIndex,
                false,
                true,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            // A null or empty name means the save dialog was cancelled; IsBusy is not set yet, so
            // there is nothing to undo.
            if (string.IsNullOrEmpty(fileName))
            {
                // Cancelled.
                return;
            }

            // Held through the export dialog, the delete prompt and tracking, so searches and
            // other exports wait.
            IsBusy = true;

            // The export dialog gets the file name and current filters, not the loaded entries or
            // the sort order.
            var exportParameters = new NavigationParameters
            {
                {"Filename", fileName},
                {nameof(IncludePatientChanges), IncludePatientChanges },
                {nameof(IncludeTestChanges), IncludeTestChanges },
                {nameof(PatientId), PatientId },
                {nameof(TestId), TestId },
                {nameof(MinDateTime), MinDateTime },
                {nameof(MaxDateTime), MaxDateTime }
            };
            var exportResult = await dialogPresenter.ShowDialog(ViewNames.AuditLogExportView, exportParameters);
            // The result is read by the keys "Exception" and "ExportedLogIds"; a null result skips
            // this branch and counts as zero exported ids.
            if (exportResult?["Exception"] is Exception exportException)
            {
                await dialogPresenter.ShowGenericDialog(Strings.ExportTests_ExportError_DialogTitle, exportException.Message, string.Empty, Strings.Dialog_Button_Ok);
                // The error path clears busy and returns without tracking or refreshing the list.
                IsBusy = false;
                return;
            }

            // Successful.
            var exportedLogIds = exportResult?["ExportedLogIds"] as List<string> ?? new List<string>();
            var deletedExportedEntries = false;
            // The delete prompt appears only when the export reported ids.
            if (exportedLogIds.Any())
            {
                var deleteAnswer = await dialogPresenter.ShowGenericDialog(Strings.Common_Success, $"{Strings.AuditLoggingView_Export_DeleteExportedEntries}\n\n{Strings.General_Dialogs_Danger}", Strings.No, Strings.Yes);
                // Only an Ok answer from the generic dialog leads to deletion.
                if (deleteAnswer == GenericDialogResult.Ok)
                {
                    // Runs off the UI thread; only the ids the export returned are deleted.
                    await Task.Run(() => { auditLogService.DeleteLogEntries(exportedLogIds); });
                    deletedExportedEntries = true;
                }
            }

            var trackingProperties = TrackingProperties;
            trackingProperties.AddRange(new List<Tuple<string, string>>
            {
                new Tuple<string, string>("ExportedEntries", $"{exportedLogIds.Count}"),
                new Tuple<string, string>("DeletedExportedEntries", deletedExportedEntries ? "Yes" : "No")
            });
            Tracker.Instance.TrackEvent("AUDITLOGEXPORT", properties: trackingProperties);
            // Must be cleared before SearchAsync, which returns early while busy; the reload from
            // page 0 then drops any deleted entries from the list.
            IsBusy = false;

            await SearchAsync();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Not awaited, since OnNavigatedTo is synchronous; the search keeps running after
            // navigation returns.
            SearchAsync();
        }
    }
}

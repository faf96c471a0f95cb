/*
 * Writes the audit log entries that match navigation-supplied filters to a comma-delimited file,
 * acting as a dialog that closes itself when done. OnNavigatedTo resets Progress, copies the
 * filter parameters into fields, and starts the export without awaiting it. The export runs on a
 * thread-pool task: it counts the matching entries once, then reads them 100 at a time in
 * ascending creation order. Each entry is written as an AuditLogExportEntry record, and Progress
 * is updated after each page. Result then carries either the exported ids or the caught exception,
 * and RequestClose is invoked in both cases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FileHelpers;
using log4net;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Regions;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Administration.Converters;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class AuditLogExportViewModel : NavigationViewModelBase, IDialogAware
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod()?.DeclaringType);

        private readonly IAuditLogService auditLogService;
        /// <summary>
        /// A single converter instance is reused for the old and new value of every exported entry.
        /// </summary>
        private readonly PropertyValueToStringConverter propertyValueToStringConverter = new PropertyValueToStringConverter();

        /// <summary>
        /// Holds a percentage from 0 to 100, and 0 also means indeterminate.
        /// </summary>
        private long progress;

        private string filename;
        private bool includePatientChanges;
        private bool includeTestChanges;
        private string patientId;
        private string testId;
        private DateTime? minDateTime;
        private DateTime? maxDateTime;

        public AuditLogExportViewModel(IAuditLogService auditLogService)
        {
            this.auditLogService = auditLogService;
        }

        protected override string ViewName => ViewNames.AuditLogExportView;

        /// <summary>
        /// Holds "ExportedLogIds" after a successful run or "Exception" after a failure, and is set
        /// before RequestClose is called.
        /// </summary>
        public NavigationParameters Result { get; private set; }

        public Action RequestClose { get; set; }

        public long Progress
        {
            get => progress;
            set
            {
                // Equal values return early. Otherwise IsIndeterminate is notified as well,
                // because it is derived from Progress.
                if (value == progress)
                {
                    return;
                }

                progress = value;
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(IsIndeterminate));
            }
        }

        public bool IsIndeterminate => Progress == 0;

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Resetting Progress to 0 makes the bar indeterminate again instead of showing the
            // previous run's percentage.
            Progress = 0;

            // Filename and both include flags are read without null handling. PatientId, TestId
            // and the two dates are allowed to be null.
            filename = navigationContext.Parameters["Filename"].ToString();
            includePatientChanges = (bool)navigationContext.Parameters["IncludePatientChanges"];
            includeTestChanges = (bool)navigationContext.Parameters["IncludeTestChanges"];
            patientId = navigationContext.Parameters["PatientId"]?.ToString();
            testId = navigationContext.Parameters["TestId"]?.ToString();
            minDateTime = (DateTime?)navigationContext.Parameters["MinDateTime"];
            maxDateTime = (DateTime?)navigationContext.Parameters["MaxDateTime"];

            // ExportAuditLogs is async void, so navigation completes while the export is still
            // running.
            ExportAuditLogs();
        }

        /// <summary>
        /// Failures inside the task are caught here and turned into an "Exception" result.
        /// RequestClose follows either outcome.
        /// </summary>
        private async void ExportAuditLogs()
        {
            try
            {
                await Task.Run(() =>
                {
                    var exportedLogIds = new List<string>();
                    long logEntriesCountProcessed = 0;
                    // Counted once, up front, and the loop stops when the processed count reaches
                    // it. With 250 entries, pages 0 to 2 skip 0, 100 and 200, the processed count
                    // goes 100, 200, 250, and Progress goes 40, 80, 100.
                    var totalLogCount = auditLogService.GetPatientLogCount(includePatientChanges, includeTestChanges, patientId, testId,
                                                                           minDateTime, maxDateTime);

                    var page = 0;
                    var engine = new FileHelperAsyncEngine<AuditLogExportEntry>
                    {
                        HeaderText = GetHeaderText()
                    };

                    // The header is written at the start of the file, and the file is closed when
                    // this block ends, before Result is set.
                    using (engine.BeginWriteFile(filename))
                    {
                        while (logEntriesCountProcessed < totalLogCount)
                        {
                            // Uses the same filters as the count, with a fixed ascending sort, so
                            // that offset paging walks one consistent order.
                            var logEntries = auditLogService.GetPatientLogs(includePatientChanges, includeTestChanges, patientId,
                                                                            testId, minDateTime, maxDateTime,
                                                                            AuditLogSortProperty.CreatedDateTime, SortOrder.Ascending,
                                                                            page * 100,
                                                                            100);
                            foreach (var logEntry in logEntries)
                            {
                                engine.WriteNext(ToExportEntry(logEntry, propertyValueToStringConverter));
                                exportedLogIds.Add(logEntry.Id);
                            }

                            // Adds the number actually returned, since the last page can be
                            // shorter than 100.
                            logEntriesCountProcessed += logEntries.Count;
                            ReportProgress(totalLogCount, logEntriesCountProcessed);
                            page++;
                        }
                    }

                    Result = new NavigationParameters
                    {
                        { "ExportedLogIds", exportedLogIds }
                    };
                });
            }
            catch (Exception exception)
            {
                Tracker.Instance.TrackException(exception, false);
                Log.Error(exception);
                Result = new NavigationParameters
                {
                    { "Exception", exception }
                };
            }

            RequestClose();
        }

        private static string GetHeaderText()

        {
            // Columns are joined with the record delimiter in the same order as the
            // AuditLogExportEntry fields. Reordering either one misaligns the header.
            return string.Join(AuditLogExportEntry.Delimiter, Strings.AuditLoggingView_Header_CreateDate, Strings.AuditLoggingView_Header_Entity,
                               Strings.Patients_PatientsDetails_PatientId, Strings.AuditLoggingView_Header_TestId,
                               Strings.AuditLoggingView_Header_User, Strings.AuditLoggingView_Header_Label,
                               Strings.AuditLoggingView_Header_OldValue, Strings.AuditLoggingView_Header_NewValue);
        }

        private static AuditLogExportEntry ToExportEntry(AuditLogInformation logEntry, PropertyValueToStringConverter converter)
        {
            return new AuditLogExportEntry
            {
                CreateDate = logEntry.CreateDate,
                Entity = logEntry.Entity,
                Label = logEntry.Label,
                PatientId = logEntry.PatientId,
                TestId = logEntry.TestId,
                User = logEntry.User,
                OldValue = ((string)converter.Convert(logEntry, typeof(string), nameof(logEntry.OldValue), CultureInfo.InvariantCulture)).RemoveLineBreaks(),
                NewValue = ((string)converter.Convert(logEntry, typeof(string), nameof(logEntry.NewValue), CultureInfo.InvariantCulture)).RemoveLineBreaks(),
            };
        }

        private void ReportProgress(long total, long current)
        {
            // Truncates rather than rounds, so 150 of 400 gives 37.5 and then 37. It is called
            // only inside the loop, where total is greater than 0.
            Progress = (long)(current / (double)total * 100);
        }
    }

    /// <summary>
    /// FileHelpers writes the fields in declaration order, and that order must match GetHeaderText.
    /// </summary>
    [DelimitedRecord(",")]
    internal class AuditLogExportEntry
    {
        /// <summary>
        /// Must stay equal to the "," in DelimitedRecord, because the header is joined with this
        /// constant.
        /// </summary>
        public const string Delimiter = ",";

        /// <summary>
        /// Every field is written quoted, and CreateDate uses a 24-hour format such as 2000-01-31
        /// 13:05:09.
        /// </summary>
        [FieldQuoted]
        [FieldConverter(ConverterKind.Date, "yyyy-MM-dd HH:mm:ss")]
        public DateTime CreateDate;

        [FieldQuoted]
        public string Entity;

        [FieldQuoted]
        public string PatientId;

        [FieldQuoted]
        public string TestId;

        [FieldQuoted]
        public string User;

        [FieldQuoted]
        public string Label;

        [FieldQuoted]
        public string OldValue;

        [FieldQuoted]
        public string NewValue;
    }
}

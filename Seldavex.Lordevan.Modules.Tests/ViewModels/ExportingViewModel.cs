/*
 * Runs one export as a dialog: navigation parameters choose the file, format, encryption and
 * whether incomplete tests are excluded. A background task then pages through the test list
 * service's current search results and hands each test to the export service, updating Status and
 * Progress as it goes. StopCommand only sets a flag that the page loop checks, so a stopped export
 * still calls FinishExport. At the end, Result carries either the upload file name or the
 * exception, and RequestClose is invoked in both cases.
 */
using log4net;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.TestsPresenting;
using Prism.Mvvm;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Tests.ViewModels
{
    class ExportingViewModel : NavigationViewModelBase, IDialogAware
    {
        private static readonly ILog Log = LogManager.GetLogger("Seldavex.Lordevan.Modules.Tests.ViewModels.ExportingViewModel");
        private readonly ITestListService testListService;
        private readonly ExportService exportService;

        public ExportingViewModel(ITestListService testListService, ExportService exportService)
        {
            this.testListService = testListService;
            this.exportService = exportService;
            StopCommand = new DelegateCommand(Stop);
        }

        protected override string ViewName => ViewNames.ExportingView;

        private bool areIncompleteTestsExcluded;
        private int progress;
        private int exportedTestCount;
        private int matchingTestsCount;
        private int page;
        /// <summary>
        /// Set from the UI by StopCommand and read by the worker loop only before each page is
        /// fetched, so the page in progress is exported in full before the loop stops.
        /// </summary>
        private bool stopRequested;
        private string status;

        public int Progress
        {
            get => progress;
            set
            {
                if (value == progress)
                {
                    return;
                }

                progress = value;
                OnPropertyChanged();
            }
        }

        public string Status
        {
            get => status;
            set
            {
                if (value == status)
                {
                    return;
                }

                status = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand StopCommand { get; }

        public NavigationParameters Result { get; private set; }

        private void Stop()
        {
            stopRequested = true;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            var filename = navigationContext.Parameters["Filename"] as string;
            // A missing or non-FileFormat Format parameter throws here, before any export begins;
            // the two flags fall back to false when absent.
            var format = navigationContext.Parameters["Format"] as FileFormat? ?? throw new ArgumentNullException(nameof(FileFormat));
            var encryptExportFile = navigationContext.Parameters["EncryptExportFile"] as bool? ?? false;
            areIncompleteTestsExcluded = navigationContext.Parameters["AreIncompleteTestsExcluded"] as bool? ?? false;
            // ExportAsync is async void, so OnNavigatedTo returns at its first await while the
            // worker keeps running.
            ExportAsync(filename, format, encryptExportFile);
        }

        public Action RequestClose { get; set; }

        private async void ExportAsync(string filename, FileFormat format, bool encryptExportFile)
        {
            // The match count is read once at the start; it bounds the loop and is the divisor for
            // Progress.
            matchingTestsCount = testListService.MatchingTestsCount;
            progress = 0;
            exportedTestCount = 0;
            page = 0;
            stopRequested = false;
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        exportService.NewExport(format, filename, encryptExportFile, false, areIncompleteTestsExcluded);
                        // With zero matching tests the body never runs, so Progress never divides
                        // by zero, and the export is still started and finished.
                        while (exportedTestCount < matchingTestsCount && !stopRequested)
                        {
                            Status = Strings.ExportTests_ExportingMessage_RetrievingTestsFromDatabase;
                            var tests = testListService.GetTests(page).ToList();
                            // An empty page ends the loop even if fewer tests than the start count
                            // were exported, so it cannot keep requesting pages past the end of
                            // the results.
                            if (!tests.Any())
                            {
                                break;
                            }
                            foreach (var test in tests)
                            {
                                Status = string.Format(Strings.ExportTests_ExportingMessage_ExportTestId, test.Id);
                                // Progress uses the count before the increment: with 4 matches it
                                // reports 0, 25, 50 and 75 as each test starts; integer division
                                // rounds down, so 1 of 3 gives 33.
                                Progress = 100 * exportedTestCount++ / matchingTestsCount;
                                exportService.Export(test);
                            }

                            page++;
                        }
                        
                        Status = Strings.Dialog_Loading;
                        exportService.FinishExport();
                    }
                    catch (Exception exc)
                    {
                        DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(exc, false);
                        Log.Error(exc);
                        // Rethrowing after logging lets the outer catch turn the failure into the
                        // Exception result instead of an upload file name.
                        throw;
                    }
                });
                // Reached only on success, including a stopped export; MainViewModel reads this
                // key to offer the upload.
                Result = new NavigationParameters
                {
                    { "ExportUploadFileName", exportService.ExportUploadFileName }
                };
                var encryptedText = encryptExportFile ? "Encrypted " : "";
                // Amount is the number of tests handed to Export, which is below the match count
                // when the export was stopped.
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackEvent("EXPORT", "Manual", $"{encryptedText}{format}", null, false, new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("Format", $"{format}"),
                    new Tuple<string, string>("Encrypted", encryptExportFile ? "Yes" : "No"),
                    new Tuple<string, string>("Amount", $"{exportedTestCount}")
                });
            }
            catch (Exception exc)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(exc, false);
                Log.Error(exc);
                Result = new NavigationParameters
                {
                    { "Exception", exc }
                };
            }

            // Reached after both success and failure, so the dialog closes with whichever Result
            // was set.
            RequestClose();
        }
    }
}

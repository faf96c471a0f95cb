/*
 * Runs the tests list view model end to end over a real store. Patients with tests are created
 * through Store, a TestListService reads them back through TestQuery, and MainViewModel runs
 * searches, paging, export and the count it makes on arrival. Each test awaits the view model's
 * commands inside UiThread.Run. Search settings go through an IPersistent store, so a second
 * MainViewModel built on the same store shows whether they were kept. GatedParameters holds a
 * search inside its settings store, and Unavailable makes every patient repository call throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Prism.Regions;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Tests;
using Seldavex.Lordevan.Modules.Tests.ViewModels;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.TestsSegment
{
    public class TestsSegmentTests : StoreTests
    {
        /// <summary>
        /// A fixed day keeps dates, page order and filtering independent of the clock.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 6);

        /// <summary>
        /// Builds a list service over the adapter's patients and sessions with an empty parser
        /// list, so tests are read as stored.
        /// </summary>
        private TestListService StoredTests() => new TestListService(new TestQuery(new PatientRepository(Adapter), new SessionRepository(Adapter)), Store,
            new TestDataParserService(new IDataParser[0]));

        /// <summary>
        /// Only the list service, settings store, dialogs and devices vary between tests; export,
        /// upload and file-format services are built over Persistent stores and Folder, with no
        /// upload log.
        /// </summary>
        private MainViewModel Main(ITestListService tests, IPersistent<TestSearchParameters> parameters, TestDialogPresenter dialogs, IDeviceService devices = null) =>
            new MainViewModel(tests, parameters, dialogs, devices, new ManualExportService(Persistent<ManualExportService.Data>(), Folder),
                new UploadServiceProvider(new FtpUploadService(Persistent<FtpUploadService.FtpData>(), null), new WebDavUploadService(Persistent<WebDavUploadService.WebDavData>(), null)),
                new FileFormatProvider(Persistent<List<FileFormatOption>>()));

        [Fact]
        public void TestsAreSearchedWithinTheDatesWithoutIncompleteOrExportedOnesAndMoreAreLoaded() => UiThread.Run(async () =>
        {
            // Thirty tests one minute apart from midnight of Day, each with one byte of raw data,
            // followed by the tests the filters must drop.
            Test[] Tests(params Test[] excluded) => Enumerable.Range(0, 30).Select(minute => new Test { Date = Day.AddMinutes(minute), RawData = new byte[1] }).Concat(excluded).ToArray();
            // P2's two extra tests fall the day before or are incomplete, and P1's fall the day
            // after or are already exported, so 60 of the 64 tests match.
            Store.Create(Patient("P2", "Doe", "Ann", Tests(new Test { Date = Day.AddDays(-1) }, new Test { Date = Day, IsIncomplete = true })), false);
            Store.Create(Patient("P1", "Roe", "Bea", Tests(new Test { Date = Day.AddDays(1) }, new Test { Date = Day, IsExported = true })), false);
            var parameters = Persistent<TestSearchParameters>();
            var viewModel = Main(StoredTests(), parameters, new TestDialogPresenter());
            viewModel.FromDate = viewModel.ToDate = Day;
            viewModel.SortProperty = SortExportProperty.PatientId;
            viewModel.AreIncompletesExcluded = viewModel.AreExportedExcluded = true;

            await viewModel.SearchCommand.Execute();
            var tests = viewModel.TestListService;
            // 60 tests match but only a page of 50 is loaded; the first is P1's minute 29, so
            // patients sort by id and each patient's tests come newest first.
            Assert.Equal((60, 50), (tests.MatchingTestsCount, tests.Tests.Count));
            Assert.Equal(("P1", Day.AddMinutes(29)), (tests.Tests[0].PatientRecord.PatientId, tests.Tests[0].Date));
            // Loading more brings the remaining 10, ending with P2's oldest test at minute 0,
            // index 59.
            await viewModel.LoadMoreCommand.Execute();

            Assert.Equal((60, "P2", Day), (tests.Tests.Count, tests.Tests[59].PatientRecord.PatientId, tests.Tests[59].Date));
            // A view model built on the same settings store, with no other services, restores the
            // sort and both exclusions, so the search stored them.
            var restored = Main(null, parameters, null);
            Assert.Equal((SortExportProperty.PatientId, true, true), (restored.SortProperty, restored.AreIncompletesExcluded, restored.AreExportedExcluded));
        });

        [Fact]
        public void ExportShowsItsProgressAndStopsAfterThePageInHand() => UiThread.Run(async () =>
        {
            // 120 tests, more than one page of 50.
            Store.Create(Patient("P1", "Doe", "Ann", Enumerable.Range(1, 120).Select(_ => new Test { Date = Day, RawData = new byte[1] }).ToArray()), false);
            var tests = StoredTests();
            var exportService = new ExportService(new ExportSettingsService(Persistent<ExportSettingsService.Data>()), tests, null, null,
                null, null, null, null, null, null, null);
            var progress = new List<int>();
            var dialogs = new TestDialogPresenter { File = Path.Combine(Folder, "export.xml") };
            // Runs the exporting view model as its dialog would: it opens with the navigation
            // parameters passed in, and the returned task completes with its Result when it asks
            // to close.
            dialogs.Dialog = (view, parameters) =>
            {
                var exporting = new ExportingViewModel(tests, exportService);
                var closed = new TaskCompletionSource<NavigationParameters>();
                exporting.RequestClose = () => closed.SetResult(exporting.Result);
                exporting.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(ExportingViewModel.Progress))
                    {
                        progress.Add(exporting.Progress);
                        // A stop is requested at every progress report, starting with the first.
                        exporting.StopCommand.Execute();
                    }
                };
                exporting.OnNavigatedTo(new NavigationContext(null, null, parameters));
                return closed.Task;
            };
            var viewModel = Main(tests, Persistent<TestSearchParameters>(), dialogs);
            await viewModel.SearchCommand.Execute();

            await viewModel.ExportCommand.Execute();

            // Despite the stops, progress runs 1 to 40, and exactly 50 tests, the page already
            // loaded, are marked exported and written to the chosen file.
            Assert.Equal(Enumerable.Range(1, 40), progress);
            Assert.Equal(50, Stored("P1").Tests.Count(t => t.IsExported));
            Assert.True(System.IO.File.Exists(dialogs.File));
        });

        [Fact]
        public void LoadMoreIsIgnoredWhileASearchAwaits() => UiThread.Run(async () =>
        {
            Store.Create(Patient("P1", "Doe", "Ann", Enumerable.Range(0, 60).Select(minute => new Test { Date = Day.AddMinutes(minute), RawData = new byte[1] }).ToArray()), false);
            var parameters = new GatedParameters();
            var viewModel = Main(StoredTests(), parameters, new TestDialogPresenter());
            // Not awaited: GatedParameters holds the search in Store until the gate is released.
            var search = viewModel.SearchCommand.Execute();

            // Runs while the search is held; the final count of 50, a single page, shows it added
            // nothing.
            await viewModel.LoadMoreCommand.Execute();
            Assert.True(viewModel.IsBusy);
            // Lets the blocked Store return, so the search can finish.
            parameters.Gate.Release();
            await search;
            Assert.Equal((false, 50), (viewModel.IsBusy, viewModel.TestListService.Tests.Count));
        });

        [Fact]
        public void AFailedCountOnArrivalIsShownAndTheSearchStillRuns() => UiThread.Run(async () =>
        {
            var dialogs = new TestDialogPresenter();
            // Every patient repository call throws; no session repository is given.
            var tests = new TestListService(new TestQuery(DispatchProxy.Create<IPatientRepository, Unavailable>(), null), Store, new TestDataParserService(new IDataParser[0]));
            // A device service with no device factories.
            var viewModel = Main(tests, Persistent<TestSearchParameters>(), dialogs, new DeviceService(null, null, new IDeviceFactory[0]));

            // Arriving starts a count and a search, and both reach the failing repository.
            viewModel.OnNavigatedTo(new NavigationContext(null, null));
            // Polls up to 100 times 20 ms, two seconds, for both error dialogs.
            for (var i = 0; i < 100 && dialogs.Shown.Count < 2; i++)
            {
                await Task.Delay(20);
            }

            // One message for the failed count and one for the search that ran anyway.
            Assert.Equal(new[] { "Database unavailable", "Database unavailable" }, dialogs.Shown);
        });

        /// <summary>
        /// A database that cannot be reached.
        /// </summary>
        public class Unavailable : DispatchProxy
        {
            /// <summary>
            /// DispatchProxy routes every call on the created interface here, so each repository
            /// method throws; the proxy type must be neither sealed nor abstract and must have a
            /// parameterless constructor.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new InvalidOperationException("Database unavailable");
        }

        /// <summary>
        /// Holds a search inside its store of the search settings until the gate opens.
        /// </summary>
        private class GatedParameters : IPersistent<TestSearchParameters>
        {
            /// <summary>
            /// Starts with no permits, so the first Wait blocks until one Release.
            /// </summary>
            public SemaphoreSlim Gate { get; } = new SemaphoreSlim(0);

            /// <summary>
            /// Fails as an unreadable store does.
            /// </summary>
            public TestSearchParameters Restore() => throw new PersistentFailedException();

            /// <summary>
            /// Blocks the caller synchronously until the test releases the gate.
            /// </summary>
            public void Store(TestSearchParameters item) => Gate.Wait();
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IA.Database.AtlasDatabase;
using Prism.Regions;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Tests;
using Seldavex.Lordevan.Modules.Tests.ViewModels;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;
using Xunit;
using static Lordevan.Tests.SegmentTestHelpers;

namespace Lordevan.Tests.Tests008
{
    public class TestsSegmentTests : Import.StoreTests
    {
        private static readonly DateTime Day = new DateTime(2024, 5, 6);

        private class StoredTests : ITestQuery
        {
            public List<Test> Tests { get; } = new List<Test>();

            public List<Test> Query() => Tests;
        }

        private static Test Test(int id, DateTime date, bool incomplete = false, bool exported = false) => new Test
        {
            Id = id, Date = date, IsIncomplete = incomplete, IsExported = exported, RawData = new byte[1],
            PatientRecord = new PatientRecord { PatientId = $"P{id % 7}", LastName = "Doe" }
        };

        private static MainViewModel Main(ITestListService tests, IPersistent<TestSearchParameters> parameters, TestDialogPresenter dialogs) =>
            new MainViewModel(tests, parameters, dialogs, null, new ManualExportService(Persistent<ManualExportService.Data>(), Path.GetTempPath()),
                new UploadServiceProvider(new FtpUploadService(Persistent<FtpUploadService.FtpData>(), null), new WebDavUploadService(Persistent<WebDavUploadService.WebDavData>(), null)),
                new FileFormatProvider(Persistent<List<FileFormatOption>>()));

        [Fact]
        public void TestsAreSearchedWithinTheDatesWithoutIncompleteOrExportedOnesAndMoreAreLoaded() => UiThread.Run(async () =>
        {
            var query = new StoredTests();
            query.Tests.AddRange(Enumerable.Range(1, 60).Select(id => Test(id, Day.AddHours(id % 20))));
            query.Tests.AddRange(new[] { Test(61, Day.AddDays(-1)), Test(62, Day.AddDays(1)), Test(63, Day, incomplete: true), Test(64, Day, exported: true) });
            var parameters = Persistent<TestSearchParameters>();
            var viewModel = Main(new TestListService(query, Store, null), parameters, new TestDialogPresenter());
            viewModel.FromDate = viewModel.ToDate = Day;
            viewModel.SortProperty = SortExportProperty.PatientId;
            viewModel.AreIncompletesExcluded = viewModel.AreExportedExcluded = true;

            await viewModel.SearchCommand.Execute();
            Assert.Equal((60, 50), (viewModel.TestListService.MatchingTestsCount, viewModel.TestListService.Tests.Count));
            await viewModel.LoadMoreCommand.Execute();

            Assert.Equal(Enumerable.Range(1, 60), viewModel.TestListService.Tests.Select(t => t.Id).OrderBy(id => id));
            var restored = Main(null, parameters, null);
            Assert.Equal((SortExportProperty.PatientId, true, true), (restored.SortProperty, restored.AreIncompletesExcluded, restored.AreExportedExcluded));
        });

        [Fact]
        public void ExportShowsItsProgressAndStopsAfterThePageInHand() => UiThread.Run(async () =>
        {
            Store.Create(Patient("P1", "Doe", "Ann", Enumerable.Range(1, 120).Select(_ => new Test { Date = Day, RawData = new byte[1] }).ToArray()), false);
            var query = new TestQuery(new PatientRepository(AtlasDatabase.Adapter), new SessionRepository(AtlasDatabase.Adapter));
            var tests = new TestListService(query, Store, new TestDataParserService(new IDataParser[0]));
            var exportService = new ExportService(new ExportSettingsService(Persistent<ExportSettingsService.Data>()), tests, null, null,
                null, null, null, null, null, null, null);
            var progress = new List<int>();
            var dialogs = new TestDialogPresenter { File = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.xml") };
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
                        exporting.StopCommand.Execute();
                    }
                };
                exporting.OnNavigatedTo(new NavigationContext(null, null, parameters));
                return closed.Task;
            };
            var viewModel = Main(tests, Persistent<TestSearchParameters>(), dialogs);
            await viewModel.SearchCommand.Execute();

            await viewModel.ExportCommand.Execute();

            Assert.Equal(Enumerable.Range(1, 40), progress);
            Assert.Equal(50, query.Query().Count(t => t.IsExported));
            Assert.True(System.IO.File.Exists(dialogs.File));
        });
    }
}

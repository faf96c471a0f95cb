using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdate.Common.Models;
using FileHelpers;
using IA.Database.AtlasDatabase;
using Prism.Regions;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Modules.Patients;
using Seldavex.Lordevan.Modules.Patients.Services;
using Seldavex.Lordevan.Modules.Patients.ViewModels;
using Seldavex.Lordevan.PrintDialogInterface;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Unassigned;
using Seldavex.Lordevan.Utilities;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Lordevan.Tests.Patients
{
    /// <summary>
    /// The Patients segment's jobs through its view models, which the container builds over the
    /// services as 003's Bootstrapper and 004's Module register them. The dialogs are answered
    /// here the way the dialog presenter hands them to their view models.
    /// </summary>
    [Collection("Atlas store file")]
    public class PatientsModuleTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly UnityContainer container = new UnityContainer();
        private readonly Dialogs dialogs = new Dialogs();
        private readonly PatientDataStore store;
        private readonly PatientRecordService recordService;
        private readonly TestService testService;

        public PatientsModuleTests()
        {
            Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", Path.Combine(folder, "Atlas.xml"));
            AtlasDatabase.Create("9d990f36-c0c1-4c82-bbf2-43013cf017e4");
            var adapter = AtlasDatabase.Adapter;
            var patients = new PatientRepository(adapter);
            store = new PatientDataStore(patients, new SessionRepository(adapter), new AuditLogService(new DbLog(adapter), adapter));
            var listService = new PatientListService(new PatientQuery(patients, adapter), new PatientFiltering());
            recordService = new PatientRecordService(store, listService);
            testService = new TestService(store, recordService);
            var readers = new IImportFileReader[] { new XmlImportFileReader(), new HiTrackImportFileReader(new FileHelperAsyncEngine<HiTrackImportFilePatient>(Encoding.UTF8)) };

            container.RegisterType(typeof(IPersistent<>), typeof(Memory<>), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(ListService<>), new ContainerControlledLifetimeManager());
            container.RegisterInstance<IPatientDataStore>(store);
            container.RegisterInstance(store);
            container.RegisterInstance<IPatientListService>(listService);
            container.RegisterInstance(recordService);
            container.RegisterInstance(testService);
            container.RegisterInstance<IAccountVerifierService>(new AccountVerifierService(AtlasDatabase.Permissions));
            container.RegisterInstance<IDialogPresenter>(dialogs);
            container.RegisterInstance<IPrintDialogPresenter>(dialogs);
            container.RegisterInstance<INotificationService>(new NotificationService());
            // Printing builds WPF documents, which do not load here; no job below prints.
            container.RegisterInstance(new ReportService(null, null, null));
            container.RegisterInstance(new TestDataParserService(new IDataParser[0]));
            container.RegisterInstance<IUnassignedTestsDataStore>(new UnassignedTestsDataStore(Path.Combine(folder, "Unassigned.db")));
            container.RegisterInstance(new ImportFilePatientDataStore(readers));
            foreach (var type in new[] { typeof(PatientFieldListService), typeof(PatientDetailFieldListService), typeof(ScreenerListViewModel), typeof(FacilityListViewModel) })
            {
                container.RegisterType(type, new ContainerControlledLifetimeManager());
            }

            container.RegisterType<IPinningService, PinningService>(new ContainerControlledLifetimeManager());
        }

        public void Dispose() => Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", null);

        private T Resolve<T>() => container.Resolve<T>();

        private PatientRecord Create(string patientId, params Test[] tests)
        {
            var patient = new PatientRecord { PatientId = patientId, LastName = "Doe", FirstName = "Ann", Gender = Gender.Female, BirthDate = new DateTime(2024, 3, 1), Tests = tests.ToList() };
            store.Create(patient, false);
            return patient;
        }

        private static Test NewTest(int day, EarSide side = EarSide.Left) => new Test
        {
            Date = new DateTime(2024, 3, day, 9, 0, 0), Method = TestMethod.DPOAE, Side = side, Screener = "A", RawData = new[] { (byte)side }
        };

        private static bool CanExecute(System.Windows.Input.ICommand command) => command.CanExecute(null);

        private static void Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }

            Assert.True(condition());
        }

        /// <summary>
        /// Opens the dialog's view model as the presenter does and lets the user act on it; the
        /// dialog's Result comes back when it asks to close.
        /// </summary>
        private void Answer<T>(string view, Action<T> act) where T : IDialogAware, INavigationAware
        {
            dialogs.Open = (name, parameters) =>
            {
                Assert.EndsWith(view, name);
                var viewModel = Resolve<T>();
                var closed = new TaskCompletionSource<NavigationParameters>();
                viewModel.RequestClose = () => closed.TrySetResult(viewModel.Result);
                viewModel.OnNavigatedTo(new NavigationContext(null, new Uri(name, UriKind.Relative), parameters));
                act(viewModel);
                return closed.Task;
            };
        }

        [Fact]
        public async Task ANewPatientIsStoredOnlyWithItsMandatoryFieldsAndThenSelectedForEditing()
        {
            Resolve<PatientFieldListService>().Items.Single(f => f.Field == PatientFieldEnum.LastName).IsMandatory = true;
            var list = Resolve<PatientListViewModel>();
            CreatePatientViewModel dialog = null;
            dialogs.Open = (name, parameters) =>
            {
                dialog = Resolve<CreatePatientViewModel>();
                var closed = new TaskCompletionSource<NavigationParameters>();
                dialog.RequestClose = () => closed.TrySetResult(dialog.Result);
                // OnNavigatedTo sizes the dialog to the main window first; the form it clears is all this needs.
                typeof(CreatePatientViewModel).GetMethod("ClearInputFields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dialog, null);
                return closed.Task;
            };

            await list.CreateCommand.Execute();
            dialog.ValidatedPatientId = "P-1";
            dialog.ValidatedBirthDate = new DateTime(2024, 3, 1);
            await dialog.CreateAndEditCommand.Execute();
            Assert.NotNull(dialog.GetErrors(nameof(dialog.ValidatedLastName)));
            Assert.Empty(store.Query("P-1"));

            dialog.ValidatedLastName = "Doe";
            await dialog.CreateAndEditCommand.Execute();
            Eventually(() => recordService.IsEditing);
            Assert.Equal(("P-1", "Doe"), (recordService.SelectedPatientRecord.PatientId, store.Read(recordService.SelectedPatientRecord.Id).LastName));
        }

        [Fact]
        public async Task AnEditedPatientIsSavedWhenNoMandatoryFieldIsLeftEmpty()
        {
            Resolve<PatientDetailFieldListService>().Items.Single(f => f.Field == PatientDetailFieldEnum.City).IsMandatory = true;
            Resolve<ListService<RiskFactorDescription>>().Items.Add(new RiskFactorDescription { Text = "NICU" });
            var id = Create("P-1").Id;
            var patient = Resolve<SelectedPatientViewModel>();
            var focusRequests = 0;
            patient.MissingFieldValueFocusRequested += (_, __) => focusRequests++;
            await recordService.SelectPatientAsync(id);

            await patient.EditPatientCommand.Execute();
            Eventually(() => patient.CanSaveChanges);
            patient.ValidatedLastName = "Roe ";
            patient.RiskFactorListViewModel.RiskFactors[0].IsRisk = true;
            await patient.SaveChangesCommand.Execute();
            Eventually(() => focusRequests == 1 && patient.CanSaveChanges);
            Assert.Equal("Doe", store.Read(id).LastName);

            patient.ValidatedCity = "Springfield";
            await patient.SaveChangesCommand.Execute();
            Eventually(() => !recordService.IsEditing);
            Assert.Equal(("Roe", "Springfield", 1), (store.Read(id).LastName, store.Read(id).AdditionalInformation.City, store.Read(id).AdditionalInformation.RiskFactors.Count));
        }

        [Fact]
        public async Task APatientIsDeletedOnlyWhenTheDeleteButtonIsChosen()
        {
            var id = Create("P-1").Id;
            var patient = Resolve<SelectedPatientViewModel>();
            await recordService.SelectPatientAsync(id);

            dialogs.Result = GenericDialogResult.Cancelled;
            await patient.DeletePatientCommand.Execute();
            Assert.NotNull(store.Read(id));

            dialogs.Result = GenericDialogResult.Ok;
            await patient.DeletePatientCommand.Execute();
            Eventually(() => store.Read(id) == null && recordService.SelectedPatientRecord == null);
        }

        [Fact]
        public async Task TickedPatientsArePinnedToTheTopAndUnpinned()
        {
            Create("P-1");
            var id = Create("P-2").Id;
            var list = Resolve<PatientListViewModel>();
            await list.PatientListService.RefreshAsync();
            Assert.False(CanExecute(list.PinSelectedCommand));

            list.PatientListService.PatientOverviews.Single(p => p.Id == id).IsSelected = true;
            await list.PinSelectedCommand.Execute();
            Eventually(() => list.PatientListService.PatientOverviews[0].Id == id);
            Assert.True(store.Read(id).IsPinned);

            await list.UnpinSelectedCommand.Execute();
            Assert.False(store.Read(id).IsPinned);
        }

        [Fact]
        public async Task AnEditedDualTestIsSavedWithItsSidesSwapped()
        {
            var id = Create("P-1", NewTest(1, EarSide.Left), NewTest(1, EarSide.Right)).Id;
            var test = Resolve<SelectedTestViewModel>();
            await recordService.SelectPatientAsync(id);
            testService.SelectedTest = testService.TestWrappers.Single();
            Answer<EditTestViewModel>("EditTestView", edit =>
            {
                var dual = (DualTestWrapper)edit.EditingTest;
                dual.LeftTest.Screener = "B";
                edit.SwapSidesCommand.Execute();
                edit.SaveChangesCommand.Execute();
            });

            await test.EditTestCommand.Execute();
            Eventually(() => store.Read(id).Tests.All(t => t.Screener == "B"));
            Assert.Equal(new[] { EarSide.Right, EarSide.Left }, store.Read(id).Tests.OrderBy(t => t.RawData[0]).Select(t => t.Side));
        }

        [Fact]
        public async Task OneSideOfADualTestIsDeletedAndACancelledDeleteKeepsTheTest()
        {
            var id = Create("P-1", NewTest(1, EarSide.Left), NewTest(1, EarSide.Right), NewTest(2)).Id;
            var test = Resolve<SelectedTestViewModel>();
            await recordService.SelectPatientAsync(id);
            testService.SelectedTest = testService.TestWrappers.OfType<DualTestWrapper>().Single();
            Answer<DeleteDualTestViewModel>("DeleteDualTestView", delete =>
            {
                Assert.False(CanExecute(delete.DeleteCommand));
                delete.DeleteLeft = true;
                delete.DeleteCommand.Execute();
            });

            await test.DeleteTestCommand.Execute();
            Assert.Equal(new[] { EarSide.Right, EarSide.Left }, store.Read(id).Tests.Select(t => t.Side));

            dialogs.Result = GenericDialogResult.Cancelled;
            await test.DeleteTestCommand.Execute();
            Assert.Equal(2, store.Read(id).Tests.Count);
        }

        [Fact]
        public async Task SelectedUnassignedTestsAreAssignedToTheChosenPatient()
        {
            var unassigned = Resolve<IUnassignedTestsDataStore>();
            unassigned.Add(new[] { NewTest(1), NewTest(2) });
            var id = Create("P-1").Id;
            var tests = Resolve<UnassignedTestsViewModel>();
            tests.OnNavigatedTo(null);
            Eventually(() => tests.TestWrappers?.Count == 2 && tests.PatientListService.PatientOverviews.Count == 1);

            tests.TestWrappers.Single(t => t.Test.Date.Day == 2).Test.IsSelected = true;
            Assert.True(tests.AreAnySelected);
            recordService.SelectedOverview = tests.PatientListService.PatientOverviews.Single();
            Assert.True(tests.CanSaveChanges);
            await tests.AssignCommand.Execute();

            Eventually(() => unassigned.RestoreAll().Count() == 1);
            Assert.Equal((2, 1), (store.Read(id).Tests.Single().Date.Day, unassigned.RestoreAll().Single().Date.Day));
        }

        [Fact]
        public async Task AnImportedPatientInConflictIsMergedAsChosenInTheMergeDialog()
        {
            Create("P-1");
            var file = Path.Combine(folder, "patients.xml");
            var imported = new PatientRecord { PatientId = "P-1", LastName = "Doe", FirstName = "Anna", Gender = Gender.Female, BirthDate = new DateTime(2024, 3, 1) };
            new XmlSerializer<List<PatientRecord>>(new Seldavex.Lordevan.Utilities.File(file, new Seldavex.Lordevan.Utilities.FileAccess())).Store(new List<PatientRecord> { imported });
            var import = Resolve<ImportPatientsViewModel>();
            import.SelectedImportFormat = FileFormat.Xml;
            dialogs.File = file;
            dialogs.Result = GenericDialogResult.Cancelled;
            Answer<MergePatientsViewModel>("MergePatientsView", merge =>
            {
                Assert.Equal(("Anna", "Ann", false), (merge.FirstNameMergeProperty.NewValue, merge.FirstNameMergeProperty.ExistingValue, CanExecute(merge.MergeCommand)));
                merge.FirstNameMergeProperty.Source = MergeSource.New;
                merge.MergeCommand.Execute();
            });

            await import.SelectFileCommand.Execute();
            import.PatientListService.AreAllSelected = true;
            await import.ImportSelectedCommand.Execute();

            Assert.Equal("Anna", store.Read(store.Query("P-1").Single().Id).FirstName);
            Assert.True(System.IO.File.Exists(file));
        }

        /// <summary>
        /// Answers the dialogs and file dialogs as the user would, and counts the print dialogs.
        /// </summary>
        private class Dialogs : IDialogPresenter, IPrintDialogPresenter
        {
            public Func<string, NavigationParameters, Task<NavigationParameters>> Open { get; set; }

            public GenericDialogResult Result { get; set; } = GenericDialogResult.Ok;

            public string File { get; set; }

            public Task<NavigationParameters> ShowDialog(string viewName, NavigationParameters parameters = null) => Open(viewName, parameters);

            public Task<GenericDialogResult> ShowGenericDialog(string message, DialogType dialogType) => Task.FromResult(Result);

            public Task<GenericDialogResult> ShowGenericDialog(string title, string text, string firstButton, string secondButton) => Task.FromResult(Result);

            public Task<GenericDialogResult> ShowUpdateInformationDialog(UpdateRequestResult update) => Task.FromResult(Result);

            public string ShowOpenFileDialog(string filter, ref int filterIndex, string initialDirectory = null) => File;

            public string ShowSaveFileDialog(string defaultExtension, string fileName, string filter, ref int filterIndex, bool createPrompt = false, bool overwritePrompt = true, string initialDirectory = null) => File;

            public string ShowOpenDirectoryDialog() => File;

            public Task ShowUploadFileDialog(string file) => Task.CompletedTask;

            void IPrintDialogPresenter.ShowDialog()
            {
            }
        }

        /// <summary>
        /// Settings kept in memory.
        /// </summary>
        private class Memory<T> : IPersistent<T> where T : new()
        {
            private T value = new T();

            public T Restore() => value;

            public void Store(T item) => value = item;
        }
    }
}

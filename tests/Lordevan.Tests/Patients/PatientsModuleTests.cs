/*
 * Drives the Patients segment through its view models, resolved from a Unity container. The
 * container holds the shared store, list, record and test services, in-memory settings, and a
 * TestDialogPresenter whose Dialog callback, Answer and File fields stand in for the user's
 * choices in dialogs. Tests create patients directly in the store, act through the view models'
 * commands, and wait with Eventually or Settled for work that ends on other threads before
 * checking the store and the services' state. The jobs covered are creating, editing, deleting and
 * pinning patients, paging the list, a GDT hand-over, editing and deleting dual tests, assigning
 * unassigned tests, and merging an imported patient.
 */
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
using Seldavex.Lordevan.Services.Gdt;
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
    /// services as the Bootstrapper and the Patients Module register them. The dialogs are answered
    /// here the way the dialog presenter hands them to their view models.
    /// </summary>
    public class PatientsModuleTests : StoreTests
    {
        /// <summary>
        /// A new container for each test instance, so the container-controlled singletons below
        /// last only for one test.
        /// </summary>
        private readonly UnityContainer container = new UnityContainer();
        private readonly TestDialogPresenter dialogs = new TestDialogPresenter();
        /// <summary>
        /// Kept in fields so tests can select patients and tests directly, on the same instances
        /// the view models receive.
        /// </summary>
        private readonly PatientRecordService recordService;
        private readonly TestService testService;

        public PatientsModuleTests()
        {
            // The patient list queries through the adapter. The record and test services are built
            // on top of it and of the shared store.
            var listService = new PatientListService(new PatientQuery(new PatientRepository(Adapter), Adapter), new PatientFiltering());
            recordService = new PatientRecordService(Store, listService);
            testService = new TestService(Store, recordService);
            var readers = new IImportFileReader[] { new XmlImportFileReader(), new HiTrackImportFileReader(new FileHelperAsyncEngine<HiTrackImportFilePatient>(Encoding.UTF8)) };

            // Open generic registration: each IPersistent<T> resolves to one in-memory Memory<T>
            // per T for the test. Settings therefore start empty, and a change made through one
            // resolved service is seen by later resolves.
            container.RegisterType(typeof(IPersistent<>), typeof(Memory<>), new ContainerControlledLifetimeManager());
            // A singleton ListService<T> for each T, so a list the test fills, such as the risk
            // factors, is the one the view models read.
            container.RegisterType(typeof(ListService<>), new ContainerControlledLifetimeManager());
            container.RegisterInstance<IPatientDataStore>(Store);
            container.RegisterInstance(Store);
            container.RegisterInstance<IPatientListService>(listService);
            container.RegisterInstance(recordService);
            container.RegisterInstance(testService);
            container.RegisterInstance<IAccountVerifierService>(new AccountVerifierService(AtlasDatabase.Permissions));
            container.RegisterInstance<IDialogPresenter>(dialogs);
            // One presenter serves both the general and the print dialogs, so everything shown
            // lands in dialogs.Shown.
            container.RegisterInstance<IPrintDialogPresenter>(dialogs);
            container.RegisterInstance<INotificationService>(new NotificationService());
            // Printing builds WPF documents, which do not load here; no job below prints.
            container.RegisterInstance(new ReportService(null, null, null));
            container.RegisterInstance(new TestDataParserService(new IDataParser[0]));
            // Unassigned tests are kept in a database file inside this test's folder.
            container.RegisterInstance<IUnassignedTestsDataStore>(new UnassignedTestsDataStore(Path.Combine(Folder, "Unassigned.db")));
            container.RegisterInstance(new ImportFilePatientDataStore(readers));
            // Singletons, so field settings changed through Resolve before a view model is built
            // are the ones that view model uses.
            foreach (var type in new[] { typeof(PatientFieldListService), typeof(PatientDetailFieldListService), typeof(ScreenerListViewModel), typeof(FacilityListViewModel) })
            {
                container.RegisterType(type, new ContainerControlledLifetimeManager());
            }

            // Pinning is resolved as a singleton service behind its interface.
            container.RegisterType<IPinningService, PinningService>(new ContainerControlledLifetimeManager());
        }

        private T Resolve<T>() => container.Resolve<T>();

        private PatientRecord Create(string patientId, params Test[] tests)
        {
            // Every created patient is Doe, Ann. The returned record's Id is what tests use to
            // read it back from the store.
            var patient = Patient(patientId, "Doe", "Ann", tests);
            Store.Create(patient, false);
            return patient;
        }

        /// <summary>
        /// Asks the command with a null parameter, as a button without a parameter does.
        /// </summary>
        private static bool CanExecute(System.Windows.Input.ICommand command) => command.CanExecute(null);

        /// <summary>
        /// Polls up to 100 times, 50 ms apart, about five seconds in all. It then checks once more,
        /// so a timeout fails with the condition false.
        /// </summary>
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
            // Replaces the presenter's Dialog callback. The next dialog shown is checked by view
            // name, a fresh view model is resolved and navigated with the presenter's parameters,
            // and act plays the user.
            dialogs.Dialog = (name, parameters) =>
            {
                Assert.EndsWith(view, name);
                var viewModel = Resolve<T>();
                var closed = new TaskCompletionSource<NavigationParameters>();
                // TrySetResult, so a second close request does not throw.
                viewModel.RequestClose = () => closed.TrySetResult(viewModel.Result);
                viewModel.OnNavigatedTo(new NavigationContext(null, new Uri(name, UriKind.Relative), parameters));
                // act runs before the task is returned. A dialog that closes inside act therefore
                // hands back an already completed task.
                act(viewModel);
                return closed.Task;
            };
        }

        [Fact]
        public async Task ANewPatientIsStoredOnlyWithItsMandatoryFieldsAndThenSelectedForEditing()
        {
            // Last name is mandatory, and the birth date defaults to today.
            Resolve<PatientFieldListService>().Items.Single(f => f.Field == PatientFieldEnum.LastName).IsMandatory = true;
            Resolve<PatientDetailFieldListService>().Items.Single(f => f.Field == PatientDetailFieldEnum.BirthDate).DefaultValueStrategy = PatientDetailFieldDefaultValueFlags.Today;
            var list = Resolve<PatientListViewModel>();
            CreatePatientViewModel dialog = null;
            // Opens a creation dialog without navigation and keeps its view model in dialog for
            // the steps below.
            dialogs.Dialog = (name, parameters) =>
            {
                dialog = Resolve<CreatePatientViewModel>();
                var closed = new TaskCompletionSource<NavigationParameters>();
                dialog.RequestClose = () => closed.TrySetResult(dialog.Result);
                // OnNavigatedTo sizes the dialog to the main window first; the form it clears is all this needs.
                typeof(CreatePatientViewModel).GetMethod("ClearInputFields", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dialog, null);
                return closed.Task;
            };

            // Opening the dialog sets dialog through the callback above.
            await list.CreateCommand.Execute();
            dialog.ValidatedPatientId = "P-1";
            dialog.ValidatedBirthDate = new DateTime(2024, 3, 1);
            // The last name is missing, so validation reports an error on it and nothing is
            // stored.
            await dialog.CreateAndEditCommand.Execute();
            Assert.NotNull(dialog.GetErrors(nameof(dialog.ValidatedLastName)));
            Assert.Empty(Store.Query("P-1"));

            dialog.ValidatedLastName = "Doe";
            // Seconds are dropped: 07:45:30 is stored as "07:45".
            dialog.ValidatedTimeOfBirth = new DateTime(2024, 3, 1, 7, 45, 30);
            await dialog.CreateAndEditCommand.Execute();
            // Creating and editing selects the new patient for editing without blocking this call,
            // hence the wait.
            Eventually(() => recordService.IsEditing);
            var stored = Store.Read(recordService.SelectedPatientRecord.Id);
            Assert.Equal(("P-1", "Doe", "07:45"), (recordService.SelectedPatientRecord.PatientId, stored.LastName, stored.TimeOfBirth));

            // With no name mandatory and the birth date set to today, a second click while the first
            // one still checks the ID (both checks end while the UI thread is busy) does not store
            // the form that the first one saved and cleared.
            Resolve<PatientFieldListService>().Items.Single(f => f.Field == PatientFieldEnum.LastName).IsMandatory = false;
            dialog.ValidatedPatientId = "P-2";
            // Both clicks start on the UI thread, which is then kept busy for 500 ms, so both ID
            // checks finish while it cannot run their continuations.
            UiThread.Run(() =>
            {
                var clicks = Task.WhenAll(dialog.CreateCommand.Execute(), dialog.CreateCommand.Execute());
                Thread.Sleep(500);
                return clicks;
            });
            // Only one P-2 is stored, and the adapter holds just P-1 and P-2.
            Assert.Equal((1, 2), (Store.Query("P-2").Count, Adapter.GetPatients().Count));
        }

        [Fact]
        public async Task AnEditedPatientIsSavedWithAUniqueIdAndStaysInEditWhileAMandatoryFieldIsEmpty()
        {
            // City is mandatory, so the first save below stays in edit mode.
            Resolve<PatientDetailFieldListService>().Items.Single(f => f.Field == PatientDetailFieldEnum.City).IsMandatory = true;
            // Adds one risk factor that the patient can tick.
            Resolve<ListService<RiskFactorDescription>>().Items.Add(new RiskFactorDescription { Text = "NICU" });
            var id = Create("P-1").Id;
            var other = Create("P-2").Id;
            var patient = Resolve<SelectedPatientViewModel>();
            var focusRequests = 0;
            patient.MissingFieldValueFocusRequested += (_, __) => focusRequests++;
            // A reload still reading when another patient is selected loses to the later choice.
            var reload = recordService.SelectPatientAsync(other);
            await recordService.SelectPatientAsync(id);
            await reload;

            await patient.EditPatientCommand.Execute();
            Eventually(() => patient.CanSaveChanges);
            // P-2 is taken by the other patient, so the ID shows an error. P-3 is free.
            patient.ValidatedPatientId = "P-2";
            Eventually(() => patient.GetErrors(nameof(patient.ValidatedPatientId)) != null);
            patient.ValidatedPatientId = "P-3";
            Eventually(() => patient.CanSaveChanges);
            // The trailing space is trimmed on save, as the stored "Roe" shows.
            patient.ValidatedLastName = "Roe ";
            patient.RiskFactorListViewModel.RiskFactors[0].IsRisk = true;
            await patient.SaveChangesCommand.Execute();
            // The first save stores the name but asks once for focus on the empty City and stays
            // in edit mode.
            Eventually(() => focusRequests == 1 && patient.CanSaveChanges);
            Assert.Equal(("Roe", true), (Store.Read(id).LastName, recordService.IsEditing));

            patient.ValidatedCity = "Springfield";
            await patient.SaveChangesCommand.Execute();
            // With City filled in, the second save ends editing.
            Eventually(() => !recordService.IsEditing);
            var saved = Store.Read(id);
            // The ticked risk factor is stored with the patient.
            Assert.Equal(("P-3", "Roe", "Springfield", 1), (saved.PatientId, saved.LastName, saved.AdditionalInformation.City, saved.AdditionalInformation.RiskFactors.Count));
        }

        [Fact]
        public async Task APatientIsDeletedOnlyWhenTheDeleteButtonIsChosen()
        {
            var id = Create("P-1").Id;
            var patient = Resolve<SelectedPatientViewModel>();
            await recordService.SelectPatientAsync(id);

            // A cancelled confirmation keeps the patient.
            dialogs.Answer = GenericDialogResult.Cancelled;
            await patient.DeletePatientCommand.Execute();
            Assert.NotNull(Store.Read(id));

            dialogs.Answer = GenericDialogResult.Ok;
            await patient.DeletePatientCommand.Execute();
            // Deleting also clears the selected record, so both checks wait together.
            Eventually(() => Store.Read(id) == null && recordService.SelectedPatientRecord == null);
        }

        [Fact]
        public async Task TickedPatientsArePinnedToTheTopAndUnpinned()
        {
            Create("P-1");
            var id = Create("P-2").Id;
            var list = Resolve<PatientListViewModel>();
            await list.PatientListService.RefreshAsync();
            // Nothing is ticked, so Pin cannot run.
            Assert.False(CanExecute(list.PinSelectedCommand));

            list.PatientListService.PatientOverviews.Single(p => p.Id == id).IsSelected = true;
            await list.PinSelectedCommand.Execute();
            // The pinned P-2 moves to first place, ahead of the earlier P-1.
            Eventually(() => list.PatientListService.PatientOverviews[0].Id == id);
            Assert.True(Store.Read(id).IsPinned);

            await list.UnpinSelectedCommand.Execute();
            Assert.False(Store.Read(id).IsPinned);
        }

        [Fact]
        public async Task EachLoadMoreAddsTheNextPatientsWhicheverThreadAsks()
        {
            Create("P-1");
            var list = Resolve<PatientListViewModel>();
            // Each page is asked for on a thread of its own.
            Task LoadMore() => Task.Factory.StartNew(() => list.LoadMoreCommand.Execute(), TaskCreationOptions.LongRunning).Unwrap();
            await LoadMore();
            // P-2 is created after the first page was loaded, so the second load must pick it up.
            Create("P-2");
            await LoadMore();
            Assert.Equal(new[] { "P-1", "P-2" }, list.PatientListService.PatientOverviews.Select(p => p.PatientId));
        }

        [Fact]
        public void APatientHandedOverInAGdtFileIsSelectedAtTheTop()
        {
            Create("P-1");
            Create("P-2");
            var file = Path.Combine(Folder, "request.gdt");
            // Builds one GDT line. Its three-digit length counts 3 length digits, 4 field digits
            // and the CRLF, which gives 9, plus the content. For "P-2" that is 012, so the line is
            // "0123000P-2" followed by CRLF.
            string Line(string field, string content) => $"{9 + content.Length:000}{field}{content}\r\n";
            System.IO.File.WriteAllText(file, Line("8000", "6301") + Line("3000", "P-2"));
            GdtService.LoadInformation(file);
            // A file of type 6301 loads as no hand-over at all.
            Assert.Equal(GdtInformationType.None, GdtService.InformationType);

            // As the main program's App reads the file it was started with.
            System.IO.File.WriteAllText(file, Line("8000", "6302") + Line("8100", "00051") + Line("3000", "P-2") + Line("3101", "Doe"));
            GdtService.LoadInformation(file);
            var list = Resolve<PatientListViewModel>();
            // Navigating to the list acts on the loaded hand-over.
            list.OnNavigatedTo(null);

            // The hand-over is reset right after the patient is selected, on the list's thread.
            Eventually(() => list.PatientListService.PatientOverviews.FirstOrDefault() is { PatientId: "P-2", IsSelected: true }
                && (GdtService.InformationType, GdtService.PatientId) == (GdtInformationType.None, null));
        }

        [Fact]
        public async Task AnEditedDualTestIsSavedWithItsSidesSwapped()
        {
            // The left and right tests of test 1 form the one dual test wrapper.
            var id = Create("P-1", Test(1, EarSide.Left), Test(1, EarSide.Right)).Id;
            var test = Resolve<SelectedTestViewModel>();
            await recordService.SelectPatientAsync(id);
            testService.SelectedTest = testService.TestWrappers.Single();
            Answer<EditTestViewModel>("EditTestView", edit =>
            {
                var dual = (DualTestWrapper)edit.EditingTest;
                dual.LeftTest.Screener = "B";
                // The left screener is edited before the sides are swapped, and saving writes both
                // tests.
                edit.SwapSidesCommand.Execute();
                edit.SaveChangesCommand.Execute();
            });

            await test.EditTestCommand.Execute();
            Eventually(() => Store.Read(id).Tests.All(t => t.Screener == "B"));
            // Both tests carry the edited screener, and, ordered by their first raw data value,
            // their sides come back swapped.
            Assert.Equal(new[] { EarSide.Right, EarSide.Left }, Store.Read(id).Tests.OrderBy(t => t.RawData[0]).Select(t => t.Side));

            // A save the store cannot write (another program holds its file) closes the dialog and is reported.
            Answer<EditTestViewModel>("EditTestView", edit => edit.SaveChangesCommand.Execute());
            // With FileShare.None held on Atlas.xml, the store's write fails while the dialog
            // saves.
            using (new FileStream(Path.Combine(Folder, "Atlas.xml"), FileMode.Open, System.IO.FileAccess.Read, FileShare.None))
            {
                var edited = test.EditTestCommand.Execute();
                Eventually(() => edited.IsCompleted);
            }

            // Exactly one message went through the presenter, which is the report of the failed
            // save.
            Assert.Single(dialogs.Shown);
        }

        [Fact]
        public async Task OneSideOfADualTestIsDeletedAndACancelledDeleteKeepsTheTest()
        {
            var id = Create("P-1", Test(1, EarSide.Left), Test(1, EarSide.Right), Test(2)).Id;
            var test = Resolve<SelectedTestViewModel>();
            await recordService.SelectPatientAsync(id);
            // The dual wrapper is test 1's pair. Test 2 is a single test.
            testService.SelectedTest = testService.TestWrappers.OfType<DualTestWrapper>().Single();
            Answer<DeleteDualTestViewModel>("DeleteDualTestView", delete =>
            {
                // No side is chosen yet, so Delete is disabled.
                Assert.False(CanExecute(delete.DeleteCommand));
                delete.DeleteLeft = true;
                delete.DeleteCommand.Execute();
            });

            await test.DeleteTestCommand.Execute();
            // The dual test's left side is gone, leaving its right side and test 2.
            Assert.Equal(new[] { EarSide.Right, EarSide.Left }, Store.Read(id).Tests.Select(t => t.Side));

            dialogs.Answer = GenericDialogResult.Cancelled;
            // A cancelled confirmation keeps both remaining tests.
            await test.DeleteTestCommand.Execute();
            Assert.Equal(2, Store.Read(id).Tests.Count);
        }

        /// <summary>
        /// On the UI thread, with the patient screen beside the list handling the store's updates,
        /// which reach it there: after Assign the screen is back in delete/create mode.
        /// </summary>
        [Fact]
        public void SelectedUnassignedTestsAreAssignedToTheChosenPatient() => UiThread.Run(async () =>
        {
            // Awaits between checks instead of sleeping, so the UI thread stays free to run the
            // continuations being waited for.
            async Task Settled(Func<bool> condition)
            {
                for (var i = 0; i < 100 && !condition(); i++)
                {
                    await Task.Delay(50);
                }

                Assert.True(condition());
            }

            var ui = SynchronizationContext.Current;
            var updatesOffTheUiThread = 0;
            // Counts store updates and reload notices that arrive off the UI thread. The test
            // expects none.
            void Updated() => updatesOffTheUiThread += SynchronizationContext.Current == ui ? 0 : 1;
            Store.PatientUpdated += (_, __) => Updated();
            var unassigned = Resolve<IUnassignedTestsDataStore>();
            // Two unassigned tests. Test(n) dates fall on day n, as the day assertions show.
            unassigned.Add(new[] { Test(1), Test(2) });
            var id = Create("P-1").Id;
            // Resolved only so the patient screen is subscribed to store updates beside the list.
            Resolve<SelectedPatientViewModel>();
            var tests = Resolve<UnassignedTestsViewModel>();
            // The reload after a change starts on the UI thread; only its reading runs on a worker.
            tests.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(tests.CanSaveChanges)) Updated(); };
            tests.OnNavigatedTo(null);
            await Settled(() => tests.TestWrappers?.Count == 2 && tests.PatientListService.PatientOverviews.Count == 1);

            // Only the day-2 test is ticked for assignment.
            tests.TestWrappers.Single(t => t.Test.Date.Day == 2).Test.IsSelected = true;
            Assert.True(tests.AreAnySelected);
            // Choosing the patient is what enables saving.
            recordService.SelectedOverview = tests.PatientListService.PatientOverviews.Single();
            Assert.True(tests.CanSaveChanges);
            await tests.AssignCommand.Execute();

            await Settled(() => unassigned.RestoreAll().Count() == 1 && Store.Read(id).Tests.Count == 1);
            // An extra half second, so late updates off the UI thread are still counted.
            await Task.Delay(500);
            Assert.Equal((2, 1), (Store.Read(id).Tests.Single().Date.Day, unassigned.RestoreAll().Single().Date.Day));
            // After Assign, no patient overview is selected.
            Assert.Equal((null, 0), (recordService.SelectedOverview, updatesOffTheUiThread));
        });

        [Fact]
        public async Task AnImportedPatientInConflictIsMergedAsChosenInTheMergeDialog()
        {
            Create("P-1");
            var file = Path.Combine(Folder, "patients.xml");
            // Same ID but the first name differs from the stored Ann, so the import raises a
            // conflict for the merge dialog.
            var imported = new PatientRecord { PatientId = "P-1", LastName = "Doe", FirstName = "Anna", Gender = Gender.Female, BirthDate = new DateTime(2024, 3, 1) };
            new XmlSerializer<List<PatientRecord>>(new Seldavex.Lordevan.Utilities.File(file, new Seldavex.Lordevan.Utilities.FileAccess())).Store(new List<PatientRecord> { imported });
            var import = Resolve<ImportPatientsViewModel>();
            import.SelectedImportFormat = FileFormat.Xml;
            dialogs.File = file;
            // The file dialog answers with this file. Generic dialogs are answered Cancelled, and
            // the file is still there at the end.
            dialogs.Answer = GenericDialogResult.Cancelled;
            Answer<MergePatientsViewModel>("MergePatientsView", merge =>
            {
                // Merge is disabled until the differing first name has a chosen source.
                Assert.Equal(("Anna", "Ann", false), (merge.FirstNameMergeProperty.NewValue, merge.FirstNameMergeProperty.ExistingValue, CanExecute(merge.MergeCommand)));
                merge.FirstNameMergeProperty.Source = MergeSource.New;
                merge.MergeCommand.Execute();
            });

            await import.SelectFileCommand.Execute();
            import.PatientListService.AreAllSelected = true;
            await import.ImportSelectedCommand.Execute();

            Assert.Equal("Anna", Store.Read(Store.Query("P-1").Single().Id).FirstName);
            // The imported file is kept after the import.
            Assert.True(System.IO.File.Exists(file));
        }

        /// <summary>
        /// Settings kept in memory.
        /// </summary>
        private class Memory<T> : IPersistent<T> where T : new()
        {
            /// <summary>
            /// Starts as new T(), so Restore does not return null before the first Store.
            /// </summary>
            private T value = new T();

            public T Restore() => value;

            public void Store(T item) => value = item;
        }
    }
}

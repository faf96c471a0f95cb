/*
 * Runs the device panel's view models against a Device that keeps its state in an XML file in the
 * test folder, with the patient store from StoreTests behind them. Attach writes a DeviceState to
 * that file and builds a DeviceService whose only factory hands out a Device over it. ConnectAsync
 * then connects and downloads. Navigation goes through a TestRegionManager that records each view,
 * and dialogs go through a TestDialogPresenter whose answers each test sets. ReadDevice
 * deserialises the file again to check what the device received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DRATELIO.Common.AutoUpdateService;
using IA.Database.AtlasDatabase;
using Prism.Regions;
using Seldavex.Eris.Hardware;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.DeviceCommunication;
using Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Unassigned;
using Seldavex.Lordevan.Services.Updates;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using SimulatedDevice;
using Xunit;
using MergeDialogParameters = Seldavex.Lordevan.Modules.Patients.ViewModels.MergeDialogParameters;
using MergeDialogResult = Seldavex.Lordevan.Modules.Patients.ViewModels.MergeDialogResult;
using PatientField = Seldavex.Lordevan.DataModel.PatientField;

namespace Lordevan.Tests.DeviceCommunication
{
    /// <summary>
    /// The device panel's view models over the simulated device and the patient store, built as
    /// the Bootstrapper and the DeviceCommunication Module register them. The device is handed out by a factory of
    /// its own rather than through the program's settings file, which every test run on the
    /// machine shares and the device service tests rewrite.
    /// </summary>
    public class DeviceCommunicationTests : StoreTests
    {
        /// <summary>
        /// Records every navigation: Views lists the view names in order, NextAsync waits for the
        /// next one, and enumerating it gives each navigation with its region.
        /// </summary>
        private readonly TestRegionManager regions = new TestRegionManager();
        /// <summary>
        /// Answers dialogs through its Dialog delegate and keeps the messages it showed in Shown.
        /// </summary>
        private readonly TestDialogPresenter dialogs = new TestDialogPresenter();
        /// <summary>
        /// Default device options; the update test switches login on in this same instance.
        /// </summary>
        private readonly DeviceOptionsService optionsService = new DeviceOptionsService(new StaticValueProvider<DeviceOptions>(new DeviceOptions()));
        private readonly PatientFieldListService fieldListService;
        private readonly PatientListService listService;
        /// <summary>
        /// The firmware test sets its Start hook to capture the file it is given.
        /// </summary>
        private readonly AutomaticUpdateService updates = new AutomaticUpdateService(new StaticValueProvider<AutomaticUpdateService.Data>(new AutomaticUpdateService.Data { LastCheck = DateTime.Now }),
            new AutoUpdateService(), new NotificationService());

        public DeviceCommunicationTests()
        {
            // Every field visible, as the program starts.
            fieldListService = new PatientFieldListService(new StaticValueProvider<List<PatientField>>(new List<PatientField>()), new PatientFieldsService(Persistent<PatientFields>()));
            // The patient overviews for the export test come from this service, which reads the
            // same adapter as Store.
            listService = new PatientListService(new PatientQuery(new PatientRepository(Adapter), Adapter), new PatientFiltering());
        }

        /// <summary>
        /// Test and device share state through this one file: Attach writes it, the Device is given
        /// it, and ReadDevice reads the result.
        /// </summary>
        private string StateFile => Path.Combine(Folder, "SimulatedDevice.Eris.xml");

        private static NavigationContext Context(NavigationParameters parameters = null) => new NavigationContext(null, null, parameters);

        private DeviceService Attach(DeviceState state)
        {
            // The state is written before the service exists, so the device found on connect
            // starts from it.
            using (var stream = System.IO.File.Create(StateFile))
            {
                new XmlSerializer(typeof(DeviceState)).Serialize(stream, state);
            }

            // There is a single factory, so every search finds this device.
            return new DeviceService(optionsService, fieldListService, new IDeviceFactory[] { new AttachedDevice(StateFile) });
        }

        private async Task<DeviceService> ConnectAsync(DeviceState state)
        {
            var service = Attach(state);
            // Connects, reads hardware info and downloads patients and unassigned tests in that
            // order, leaving the service connected with its data loaded for the import, export and
            // update view models.
            await service.SearchAndConnectAsync();
            await service.GetHardwareInfo();
            await service.DownloadPatientsAsync(false);
            await service.DownloadUnassignedTestsAsync(false);
            return service;
        }

        private DeviceState ReadDevice()
        {
            using (var stream = System.IO.File.OpenRead(StateFile))
            {
                return (DeviceState)new XmlSerializer(typeof(DeviceState)).Deserialize(stream);
            }
        }

        /// <summary>
        /// The module's singleton, on a region manager that records where it navigates.
        /// </summary>
        private DeviceViewNavigationService Navigation(IDeviceService service)
        {
            var local = new LocalRegionManager();
            // Points the LocalRegionManager's private RegionManager backing field at the recorder,
            // so the navigation service's requests land in regions.
            typeof(LocalRegionManager).GetField("<RegionManager>k__BackingField", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(local, regions);
            return new DeviceViewNavigationService(service, local);
        }

        private ExportPatientsViewModel ExportViewModel(IDeviceService service) =>
            new ExportPatientsViewModel(service, listService, Navigation(service), Store, updates, dialogs);

        [Fact]
        public async Task ConnectingLandsOnTheImportViewWhenTheDeviceHoldsData()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            state.Patients.Add(Patient("P1", "Doe", "Jane"));
            var service = Attach(state);
            var viewModel = new SearchAndConnectViewModel(service, Navigation(service));

            viewModel.OnNavigatedTo(Context());

            // With one patient on the device, the panel goes to the import view once the
            // connection succeeds.
            Assert.Equal(ViewNames.ImportPatientsView, await regions.NextAsync());
            Assert.True(viewModel.IsConnected);
            Assert.False(viewModel.IsError);
            Assert.Equal(1, service.PatientsAwaitingImportCount);
        }

        [Fact]
        public async Task ADeviceWithoutANameIsReportedAsUnsupported()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            // An empty hardware name makes the device unsupported.
            state.HardwareInfo.Name = "";
            var service = Attach(state);
            var viewModel = new SearchAndConnectViewModel(service, Navigation(service));

            // No view is opened in this case, so the test waits for IsQuerying to turn false
            // instead, for up to 20 seconds.
            var queried = new TaskCompletionSource<bool>();
            viewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(viewModel.IsQuerying) && !viewModel.IsQuerying)
                {
                    queried.TrySetResult(true);
                }
            };

            viewModel.OnNavigatedTo(Context());
            await queried.Task.WaitAsync(TimeSpan.FromSeconds(20));

            Assert.True(viewModel.IsError);
            Assert.Equal(Strings.UnsupportedDevice_Error_Header, viewModel.Header);
            Assert.Empty(regions.Views);
        }

        [Fact]
        public void AFailedConnectionIsExplainedInTheErrorPanel()
        {
            // The only factory fails at once with DeviceOperationFailedException; the asserts
            // follow OnNavigatedTo directly, with no wait.
            var service = new DeviceService(optionsService, fieldListService, new IDeviceFactory[] { new UnreachableDevice() });
            var viewModel = new SearchAndConnectViewModel(service, Navigation(service));

            viewModel.OnNavigatedTo(Context());

            Assert.True(viewModel.IsError);
            Assert.Equal((Strings.ConnectToDevice_Error_Title, Strings.ConnectToDevice_Error_Message), (viewModel.Header, viewModel.Body));
        }

        [Fact]
        public async Task NavigationFollowsTheDeviceState()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            state.UnassignedTests.Add(new Test());
            var service = Attach(state);
            var navigation = Navigation(service);

            // Five refreshes record six views. Before connecting and before downloading, the panel
            // shows the search view; after the downloads, the import view for the unassigned test;
            // after marking it transferred, the export view. The update configuration view follows
            // once updates are enabled, and the reconnect view after the soft disconnect.
            navigation.RefreshDeviceView();
            await service.SearchAndConnectAsync();
            navigation.RefreshDeviceView();
            await service.DownloadPatientsAsync(false);
            await service.DownloadUnassignedTestsAsync(false);
            navigation.RefreshDeviceView();
            // Downloading with the flag set returns the tests to mark; with no patients passed,
            // only the unassigned test is marked transferred.
            await service.MarkAsTransferredAsync(new PatientRecord[0], await service.DownloadUnassignedTestsAsync(true));
            navigation.RefreshDeviceView();
            service.IsUpdateEnabled = true;
            await service.SoftDisconnectAsync();
            navigation.RefreshDeviceView();

            Assert.Equal(new[]
            {
                ViewNames.SearchAndConnectView, ViewNames.SearchAndConnectView, ViewNames.ImportPatientsView, ViewNames.ExportPatientsView,
                ViewNames.UpdateConfigurationView, ViewNames.ReconnectView
            }, regions.Views);
            Assert.All(regions, navigation => Assert.Equal(RegionNames.ShellContent, navigation.Region));
        }

        [Fact]
        public async Task ImportSettlesAMergeConflictAndATestMissingItsScreener()
        {
            // Two stored patients with the device patient's ID; the tracking ID, hidden in the field
            // list, differs only from the second.
            var (first, second, incoming) = (Patient("P1", "Doe", "Jane"), Patient("P1", "Doe", "Jane"), Patient("P1", "Doe", "Janet", Test(2)));
            (first.AdditionalInformation.TrackingId, second.AdditionalInformation.TrackingId, incoming.AdditionalInformation.TrackingId) = ("T-1", "T-2", "T-1");
            Store.Create(first, false);
            Store.Create(second, false);
            // With the tracking ID field hidden, the merge dialog keeps it out of view until the
            // values conflict.
            fieldListService.Items.Single(field => field.Field == PatientFieldEnum.TrackingId).IsVisible = false;
            var state = DeviceState.New(DeviceFamily.Eris);
            state.Patients.Add(incoming);
            var unscreened = Patient("P2", "Roe", "Ann");
            unscreened.AdditionalInformation.ReasonNotScreened = ReasonNotScreened.Refused;
            state.Patients.Add(unscreened);
            // Besides the merge, the import has one new patient who refused screening, so a
            // screener and facility must be supplied, and one unassigned test.
            state.UnassignedTests.Add(Test(3));
            var service = await ConnectAsync(state);
            var answers = new Dictionary<string, Func<NavigationParameters, NavigationParameters>>();
            // Each dialog is answered by the entry for its view name; a dialog with no entry
            // throws from the dictionary lookup.
            dialogs.Dialog = (view, parameters) => Task.FromResult(answers[view](parameters));
            answers[ViewNames.MergePatientsView] = parameters =>
            {
                var given = (MergeDialogParameters)parameters[MergeDialogParameters.Key];
                // RequestClose does nothing here; the dialog's Result is returned to the import
                // instead.
                var dialog = new MergePatientsViewModel(Store, new AccountVerifierService(AtlasDatabase.Permissions), fieldListService) { RequestClose = () => { } };
                // As OnNavigatedTo opens the dialog once it sized it to the main window (WPF, which does not load here).
                (dialog.MergedDataCollection, dialog.TargetId) = (given.AutoMergedDataCollection, "P1");
                (dialog.FirstNameMergeProperty.NewValue, dialog.TrackingIdMergeProperty.NewValue) = ("Janet", "T-1");
                // The private update steps run by reflection; on the first page the tracking ID
                // stays hidden because the stored and incoming values agree on T-1.
                TestHelpers.Call(dialog, "UpdateMergeProperties");
                TestHelpers.Call(dialog, "UpdateVisibilities");
                Assert.False(dialog.IsTrackingIdVisible);

                // On the second patient's page the tracking ID conflicts, so it shows; the user keeps the device's values.
                dialog.NextCommand.Execute();
                Assert.True(dialog.IsTrackingIdVisible);
                (dialog.FirstNameMergeProperty.Source, dialog.TrackingIdMergeProperty.Source) = (MergeSource.New, MergeSource.New);
                // With both choices taken from the device, Merge is allowed.
                Assert.True(((System.Windows.Input.ICommand)dialog.MergeCommand).CanExecute(null));
                dialog.MergeCommand.Execute();
                return dialog.Result;
            };
            answers[ViewNames.MissingDataView] = parameters =>
            {
                var records = new PatientRecordService(Store, listService);
                var tests = new TestService(Store, records);
                var dialog = new MissingDataViewModel(new Seldavex.Lordevan.Modules.Patients.ViewModels.ScreenerListViewModel(tests, records, List(new Screener { Id = "Anna" })),
                    new Seldavex.Lordevan.Modules.Patients.ViewModels.FacilityListViewModel(records, tests, List(new Facility { Text = "North" })));
                var closed = false;
                dialog.RequestClose = () => closed = true;
                // Resolve stays disabled until both a screener and a facility are chosen, and
                // resolving closes the dialog.
                dialog.OnNavigatedTo(Context(parameters));
                System.Windows.Input.ICommand resolve = dialog.ResolveCommand;
                Assert.False(resolve.CanExecute(null));
                Assert.Contains("Anna", dialog.ScreenerListViewModel.Screeners);
                dialog.SelectedScreener = "Anna";
                Assert.False(resolve.CanExecute(null));
                dialog.SelectedFacility = "North";
                Assert.True(resolve.CanExecute(null));
                dialog.ResolveCommand.Execute();
                Assert.True(closed);
                return dialog.Result;
            };
            // The test list, export and automatic export services form the chain that writes
            // automatic.xml into the test folder after the import, as asserted below.
            var testListService = new TestListService(new TestQuery(new PatientRepository(Adapter), new SessionRepository(Adapter)), Store,
                new TestDataParserService(new IDataParser[] { new Seldavex.Lordevan.Devices.Eris.DataParser(DeviceFamily.Eris) }));
            var exportService = new ExportService(new ExportSettingsService(new StaticValueProvider<ExportSettingsService.Data>(new ExportSettingsService.Data())), testListService, null, null,
                List<Screener>(), List<Facility>(), List<PatientDetailField>(), List<PhysicianDescription>(), List<InsuranceDescription>(), List<RaceDescription>(), List<NurseryTypeDescription>());
            var automaticExport = new AutomaticExportService(new StaticValueProvider<AutomaticExportService.Data>(new AutomaticExportService.Data()), exportService, Folder)
            {
                ExportFilename = Path.Combine(Folder, "automatic.xml")
            };
            // Unassigned tests from the device go into their own data file in the test folder.
            var importService = new ImportService(service, Store, new UnassignedTestsDataStore(Path.Combine(Folder, "Unassigned.db")), automaticExport);
            var viewModel = new ImportPatientsViewModel(service, Navigation(service), importService, dialogs, null, null, null, new AccountVerifierService(AtlasDatabase.Permissions), null);
            viewModel.OnNavigatedTo(Context());

            viewModel.ExpandCommand.Execute();
            // Expand first, then import; the await covers both dialogs, whose effects the asserts
            // check.
            await viewModel.ImportCommand.Execute();

            Assert.Equal(Strings.Transfer_Success_Title, viewModel.Header);
            // The summary reports one added patient (P2), one merge and one unassigned test; the
            // empty last item comes from the newline that ends the body.
            Assert.Equal(new[]
            {
                string.Format(Strings.TransferTestsToPC_Result_NoOfAddedPatients, 1), string.Format(Strings.TransferTestsToPC_Result_NoOfMergedPatients, 1),
                string.Format(Strings.TransferTestsToPC_Result_NoOfAddedUnassignedTests, 1), ""
            }, viewModel.Body.Split(Environment.NewLine));
            Assert.True(viewModel.IsImportComplete && viewModel.IsSummaryAvailable);
            var merged = Store.Read(second.Id);
            // The merge lands on the second stored patient, taking the device's first name and
            // tracking ID and the incoming test.
            Assert.Equal(("Janet", "T-1", 1), (merged.FirstName, merged.AdditionalInformation.TrackingId, merged.Tests.Count));
            Assert.Equal(new[] { "Anna", "North" }, new[] { Stored("P2").AdditionalInformation.ReasonNotScreenedScreener, Stored("P2").AdditionalInformation.ReasonNotScreenedFacility });
            Assert.True(System.IO.File.Exists(automaticExport.ExportFilename));
            // Nothing is left awaiting import.
            Assert.Equal((0, 0), (service.PatientsAwaitingImportCount, service.UnassignedTestsAwaitingImportCount));

            // Done moves the panel on to the export view.
            viewModel.DoneCommand.Execute();
            Assert.Equal(ViewNames.ExportPatientsView, regions.Views.Last());
        }

        [Fact]
        public async Task ExportSendsTheSelectedPatientsUntilTheDeviceIsFull()
        {
            foreach (var patient in new[] { Patient("P1", "Doe", "Ada"), Patient("P2", "Roe", "Bea"), Patient("P3", "Poe", "Cy") })
            {
                Store.Create(patient, false);
            }

            var state = DeviceState.New(DeviceFamily.Eris);
            // The device has room for two patients, so the first export of two fills it and the
            // later export of P3 is refused.
            state.Capacity = 2;
            var service = await ConnectAsync(state);
            // The list is refreshed after the patients are stored, so the overviews include all
            // three.
            await listService.RefreshAsync();
            var viewModel = ExportViewModel(service);
            var bounced = 0;
            // Counts the IsBouncing change notifications raised during the export.
            viewModel.PropertyChanged += (sender, args) => bounced += args.PropertyName == nameof(viewModel.IsBouncing) ? 1 : 0;
            Select("P1", "P2");

            viewModel.ExpandCommand.Execute();
            Assert.Equal(string.Format(Strings.TransferPatientsToDevice_Intro_Message, 2), viewModel.Body);
            await viewModel.ExportCommand.Execute();

            Assert.True(viewModel.IsBouncing && bounced > 0);
            Assert.Equal(Strings.Transfer_Success_Title, viewModel.Header);
            Assert.Equal(string.Format(Strings.TransferPatientsToDevice_Success_Message, 2), viewModel.Body);
            // Sorted because only the set of patients on the device is checked, not their order.
            Assert.Equal(new[] { "P1", "P2" }, ReadDevice().Patients.Select(patient => patient.PatientId).OrderBy(id => id));

            Select("P3");
            await viewModel.ExportCommand.Execute();

            Assert.Equal(Strings.TransferPatientsToDevice_Error_DeviceIsFullMessage, viewModel.Body);
            // A full device ends in the error message with the panel locked.
            Assert.False(viewModel.IsUnlocked);
        }

        /// <summary>
        /// Selects exactly the given IDs and clears every other overview, so the second export
        /// sends only P3.
        /// </summary>
        private void Select(params string[] patientIds)
        {
            foreach (var overview in listService.PatientOverviews)
            {
                overview.IsSelected = patientIds.Contains(overview.PatientId);
            }
        }

        [Fact]
        public async Task UpdateSendsTheSettingsAndSwitchesOffFieldsWithoutEntries()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            // Physician is visible on the device, while the physician list sent below is empty.
            state.Configuration.VisibleFields.Add(Seldavex.Eris.Hardware.PatientField.Physician);
            var service = await ConnectAsync(state);
            // With login switched on here, the device ends up with the screener dialog option
            // enabled.
            optionsService.DeviceOptions.LoginEnabled = true;
            var signed = new byte[] { 1, 2 }.AsHashed();
            // One signed and one unsigned protocol, both active; only the signed one reaches the
            // device.
            var protocols = List(new Protocol { Name = "Quick", RawBytes = signed.ProtocolBytes(), Hash = signed.HashBytes(), IsActive = true },
                new Protocol { Name = "Unsigned", RawBytes = new byte[] { 3 }, IsActive = true });
            // Of the two screeners, only the active one is sent.
            var viewModel = new UpdateConfigurationViewModel(service, List(new Screener { Id = "Anna", IsActive = true }, new Screener { Id = "Bob" }), Navigation(service),
                List(new Facility { Text = "North" }), List<RiskFactorDescription>(), List<EthnicityDescription>(), protocols, List<PhysicianDescription>(),
                List<NurseryTypeDescription>(), List<InsuranceDescription>(), dialogs);
            viewModel.OnNavigatedTo(Context());

            viewModel.ExpandCommand.Execute();
            viewModel.AreProtocolsIncluded = true;
            await viewModel.UpdateCommand.Execute();

            var device = ReadDevice();
            Assert.Equal("Anna", Assert.Single(device.Screeners).Id);
            Assert.Equal(new[] { "North" }, device.Lists.Single(list => list.List == DeviceList.BirthFacilities).Entries);
            Assert.Equal("Quick", Assert.Single(device.Protocols).Name);
            Assert.Contains(Option.ScreenerDialog, device.Configuration.EnabledOptions);
            // The empty physician list switches the field off on the device, and a dialog says so.
            Assert.DoesNotContain(Seldavex.Eris.Hardware.PatientField.Physician, device.Configuration.VisibleFields);
            Assert.Contains(Strings.UpdateConfiguration_PhysicianDisabled_Body, dialogs.Shown);
            Assert.True(viewModel.IsUpdateComplete);
            Assert.False(viewModel.IsExpanded);

            // The device restarts for its new options, so the panel looks for it again.
            Assert.Equal(ViewNames.SearchAndConnectView, await regions.NextAsync());
            Assert.False(service.IsConnected);
        }

        [Fact]
        public async Task ASoftDisconnectedDeviceIsReconnected()
        {
            var service = await ConnectAsync(DeviceState.New(DeviceFamily.Eris));
            var exportViewModel = ExportViewModel(service);
            exportViewModel.OnNavigatedTo(Context());

            await exportViewModel.SoftDisconnectCommand.Execute();

            Assert.True(service.IsSoftDisconnected);
            Assert.Equal(ViewNames.ReconnectView, regions.Views.Last());

            var viewModel = new ReconnectViewModel(service, Navigation(service));
            viewModel.OnNavigatedTo(Context());
            await viewModel.ReconnectCommand.Execute();

            Assert.True(viewModel.IsConnected);
            Assert.False(service.IsSoftDisconnected);
            Assert.Equal(ViewNames.SearchAndConnectView, regions.Views.Last());
        }

        [Fact]
        public async Task NewerFirmwareIsOfferedOnConnectAndStartedOnceTheDeviceIsReleased()
        {
            // ProgramDataFiles over the settings file is disposed when the block ends, even if an
            // assert fails.
            using (new ProgramDataFiles(ProgramDataFiles.SettingsFile))
            {
                // The release of version 1.1 with the content "firmware" is what gets offered when
                // the panel expands.
                Release("Eris", new Version(1, 1), "firmware");
                var service = await ConnectAsync(DeviceState.New(DeviceFamily.Eris));
                var started = new TaskCompletionSource<(string File, bool Released)>();
                // Start records the file and whether the device was already soft disconnected at
                // that moment, which shows the device is released first.
                updates.Start = file => started.TrySetResult((file, service.IsSoftDisconnected));
                var viewModel = ExportViewModel(service);
                viewModel.OnNavigatedTo(Context());

                viewModel.ExpandCommand.Execute();

                var (file, released) = await started.Task.WaitAsync(TimeSpan.FromSeconds(20));
                Assert.True(released);
                Assert.Equal("firmware", System.IO.File.ReadAllText(file));
                // The downloaded firmware's folder is removed so it does not outlive the test.
                Directory.Delete(Path.GetDirectoryName(file), true);
                Assert.Equal("update 1.1: Fixes", dialogs.Shown.Single());
                Assert.Equal(ViewNames.ReconnectView, regions.Views.Last());
            }
        }

        /// <summary>
        /// The simulated device attached to this test.
        /// </summary>
        private class AttachedDevice : IDeviceFactory
        {
            private readonly string stateFile;

            public AttachedDevice(string stateFile) => this.stateFile = stateFile;

            public DeviceFamily Family => DeviceFamily.Eris;

            /// <summary>
            /// Each search yields a new Device over the same state file, so a reconnect picks up
            /// whatever the file holds at that time.
            /// </summary>
            public Task<IDevice> FindDeviceAsync() => Task.FromResult<IDevice>(new Device(Family, stateFile));
        }

        /// <summary>
        /// A device found on a port that the program cannot talk to.
        /// </summary>
        private class UnreachableDevice : IDeviceFactory
        {
            /// <summary>
            /// Always fails with DeviceOperationFailedException, which the connect view reports as
            /// a connection error.
            /// </summary>
            public Task<IDevice> FindDeviceAsync() => Task.FromException<IDevice>(new DeviceOperationFailedException("The device does not answer."));
        }
    }
}

/*
 * Runs the migration tool's services over legacy files that each test writes into its folder. The
 * services run through the migrating dialog's view model, and the tests check that accounts,
 * screeners, facilities, risk factors, protocols, device options, the report header, and patients
 * with tests arrive in the test's adapter and store, where the main program's repositories read
 * them back. Other tests cover a failure partway through, which stops at the failing section and
 * keeps every source, and the deletion of sources, which depends on the platform offering a
 * recycle bin. PathService maps the folder to each legacy file, and the one UserChoice shared by
 * all services selects the sections and the deletion.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IA.Atlas.Adapter;
using IA.Atlas.Interface;
using MigrationTool.Services;
using MigrationTool.ViewModels;
using Prism.Regions;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Database;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Print;
using Seldavex.Lordevan.Utilities;
using Xunit;
using File = Seldavex.Lordevan.Utilities.File;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;

namespace Lordevan.Tests.Migration
{
    /// <summary>
    /// The migration tool's services, built as its Bootstrapper registers them, move a legacy folder the
    /// test writes into the host platform stand-in, where the main program reads them back.
    /// </summary>
    public class MigrationTests : StoreTests
    {
        private readonly PathService paths;
        /// <summary>
        /// A single instance handed to every service and to the dialog, so a change a test makes
        /// before Run is seen by all of them.
        /// </summary>
        private readonly UserChoice choice;

        public MigrationTests()
        {
            paths = new PathService(Folder);
            // Every section starts selected. Tests deselect one or turn on source deletion before
            // Services or Run builds the services.
            choice = new UserChoice(paths)
            {
                IsAccountsSelected = true, IsConfigurationSelected = true, IsDeviceConfigurationSelected = true,
                IsReportConfigurationSelected = true, IsPatientAndTestSelected = true
            };
        }

        /// <summary>
        /// A file wrapper over the given path, used by both the encrypted and the XML persistence.
        /// </summary>
        private static File Open(string path) => new File(path, new FileAccess());

        /// <summary>
        /// Writes a legacy file as the old program kept it: encrypted for accounts and screeners,
        /// and plain XML for the rest.
        /// </summary>
        private static void Write<T>(string path, T value, bool encrypted = false) =>
            (encrypted ? new Encryptor<T>(Open(path)) : (IPersistent<T>)new XmlSerializer<T>(Open(path))).Store(value);

        /// <summary>
        /// What the main program reads under the key.
        /// </summary>
        private static T Read<T>(string key) => new SettingsRepository<T>(new AtlasAdapter(MainProgramId), key).Restore();

        /// <summary>
        /// In the Bootstrapper's order. The report configuration gets no logo store: its image type
        /// loads on Windows only.
        /// </summary>
        private IMigrationService[] Services() => new IMigrationService[]
        {
            new AccountMigrationService(new Encryptor<List<Account>>(Open(paths.AccountsPath)),
                new AccountCreatorService(new PermissionsRepository(Adapter)), Adapter, choice, paths),
            new ConfigurationMigrationService(choice,
                new Encryptor<List<Screener>>(Open(paths.ScreenersPath)), new ListService<Screener>(new SettingsRepository<List<Screener>>(Adapter, "ScreenerList")),
                new XmlSerializer<List<Facility>>(Open(paths.FacilitiesPath)), new ListService<Facility>(new SettingsRepository<List<Facility>>(Adapter, "FacilityList")),
                new XmlSerializer<List<RiskFactorDescription>>(Open(paths.RiskFactorsPath)),
                new SettingsRepository<List<RiskFactorDescription>>(Adapter, "RiskFactorDescriptionList"), paths),
            new DeviceConfigurationMigrationService(choice,
                new XmlSerializer<List<Protocol>>(Open(paths.ProtocolsPath)), new ListService<Protocol>(new SettingsRepository<List<Protocol>>(Adapter, "ProtocolList")),
                new XmlSerializer<DeviceOptions>(Open(paths.DeviceOptionsPath)), new DeviceOptionsService(new SettingsRepository<DeviceOptions>(Adapter, "DeviceOptions")), paths),
            new ReportConfigurationMigrationService(choice, new XmlSerializer<ReportConfigurationService.Data>(Open(paths.ReportHeaderPath)),
                new ReportConfigurationService(new SettingsRepository<ReportConfigurationService.Data>(Adapter, "ReportConfigurationServiceData"), null), paths),
            new PatientsAndTestsMigrationService(choice,
                new Seldavex.Lordevan.Database.PatientDataStore(new ContextFactory(new ConnectionInfo(paths.DatabasePath))), Store, Adapter, paths)
        };

        /// <summary>
        /// Runs the services as the migrating dialog does; its result is null after a success.
        /// </summary>
        private NavigationParameters Run()
        {
            // A fresh set of services for each run, built after the test has set up its files and
            // its choice.
            var viewModel = new MigratingViewModel(Services(), new MigratingNotificationService());
            var closed = new TaskCompletionSource<bool>();
            // The view model asks to close once the run ends, whether it succeeded or failed.
            viewModel.RequestClose = () => closed.SetResult(true);
            // The choice is passed under the UserChoice key, as the page before the migrating
            // dialog passes it.
            viewModel.OnNavigatedTo(new NavigationContext(null, new Uri("MigratingView", UriKind.Relative), new NavigationParameters { { "UserChoice", choice } }));
            // Waits at most 30 seconds, so a run that never closes fails the test instead of
            // hanging it.
            Assert.True(closed.Task.Wait(TimeSpan.FromSeconds(30)));
            return viewModel.Result;
        }

        /// <summary>
        /// The legacy database: each patient (without its tests) and each test as XML.
        /// </summary>
        private void WriteDatabase(params PatientRecord[] patients)
        {
            // The legacy database file at the path that the patients service's ConnectionInfo
            // reads.
            using var connection = new SqlCeConnection("Data Source=" + paths.DatabasePath);
            connection.Open();
            void Execute(string sql, int id = 0, object item = null)
            {
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                // Both parameters are added to every command, even where the SQL uses neither.
                // Without an item, @data is an empty string.
                command.Parameters.AddWithValue("@id", id);
                var xml = new StringWriter();
                // Serialized with the item's runtime type, so a patient and a test each get their
                // own XML root.
                if (item != null) new System.Xml.Serialization.XmlSerializer(item.GetType()).Serialize(xml, item);
                command.Parameters.AddWithValue("@data", xml.ToString());
                command.ExecuteNonQuery();
            }

            // Two tables: patients by ID, and tests pointing at their patient's ID.
            Execute("CREATE TABLE Patients (Id INTEGER PRIMARY KEY, Data TEXT); CREATE TABLE Tests (Id INTEGER PRIMARY KEY, PatientId INTEGER, Data TEXT)");
            // IDs start at 1 and follow the argument order. For example, the second patient gets
            // ID 2, and its tests are inserted with PatientId 2.
            for (var id = 1; id <= patients.Length; id++)
            {
                var tests = patients[id - 1].Tests.ToList();
                // Tests are cleared before the patient is serialized, so they are kept only as
                // Tests rows. This empties the caller's records too.
                patients[id - 1].Tests.Clear();
                Execute("INSERT INTO Patients (Id, Data) VALUES (@id, @data)", id, patients[id - 1]);
                tests.ForEach(test => Execute("INSERT INTO Tests (PatientId, Data) VALUES (@id, @data)", id, test));
            }
        }

        [Fact]
        public void AccountsBecomeUsersWithExaminersInTheProgramsGroups()
        {
            // bob exists already, as an administrator, before his legacy account is migrated.
            Adapter.AddUser(new AtlasUser { Name = "bob", PermissionGroup = PermissionsRepository.AdministratorsGroup, IsEnabled = true });
            Write(paths.AccountsPath, new List<Account> { new Account { AccountName = "anna", IsAdministrator = true }, new Account { AccountName = "bob" } }, true);

            // A null result means the run succeeded.
            Assert.Null(Run());

            var users = Adapter.GetUsers();
            var anna = users.Single(u => u.Name == "anna");
            Assert.Equal(PermissionsRepository.AdministratorsGroup, anna.PermissionGroup);
            // anna's new user also gets an examiner linked to it by user ID.
            Assert.Equal(anna.Id, Adapter.GetExaminers().Single(e => e.Name == "anna").UserId);
            // bob is not an administrator in his legacy account, and he ends up in the users group
            // although his existing user was an administrator.
            Assert.Equal(PermissionsRepository.UsersGroup, users.Single(u => u.Name == "bob").PermissionGroup);
            Assert.Contains(Adapter.GetPermissionGroups(), g => g.Name == PermissionsRepository.UsersGroup);
        }

        [Fact]
        public void ConfigurationDeviceAndReportSettingsReachTheMainProgram()
        {
            Write(paths.ScreenersPath, new List<Screener> { new Screener { Id = "S1" } }, true);
            Write(paths.FacilitiesPath, new List<Facility> { new Facility { Text = "Ward 3" } });
            Write(paths.RiskFactorsPath, new List<RiskFactorDescription> { new RiskFactorDescription { Text = "NICU" } });
            Write(paths.ProtocolsPath, new List<Protocol> { new Protocol { Name = "Quick" } });
            Write(paths.DeviceOptionsPath, new DeviceOptions { AutoIdEnabled = true, PrinterEnabled = true });
            Write(paths.ReportHeaderPath, new ReportConfigurationService.Data { Header = "Clinic", ReportFormat = ReportFormat.Detailed });

            Assert.Null(Run());

            Assert.Equal("S1", Read<List<Screener>>("ScreenerList").Single().Id);
            // A facility's legacy Text is expected back as its Name.
            Assert.Equal("Ward 3", Read<List<Facility>>("FacilityList").Single().Name);
            Assert.Equal("NICU", Read<List<RiskFactorDescription>>("RiskFactorDescriptionList").Single().Text);
            Assert.Equal("Quick", Read<List<Protocol>>("ProtocolList").Single().Name);
            var options = Read<DeviceOptions>("DeviceOptions");
            // LoginEnabled was never set, so it stays false.
            Assert.Equal((true, true, false), (options.AutoIdEnabled, options.PrinterEnabled, options.LoginEnabled));
            var header = Read<ReportConfigurationService.Data>("ReportConfigurationServiceData");
            Assert.Equal(("Clinic", ReportFormat.Detailed), (header.Header, header.ReportFormat));
        }

        [Fact]
        public void PatientsAreCreatedOrMergedIntoTheOneExistingPatientWithTheirTests()
        {
            // P-2 already exists with one test. The legacy database holds a new P-1 and a P-2 that
            // differs in last and first name and has another test.
            var existing = new PatientRecord { PatientId = "P-2", LastName = "Doe", Tests = { new Test { Date = new DateTime(2024, 1, 1) } } };
            Store.Create(existing, false);
            WriteDatabase(
                new PatientRecord { PatientId = "P-1", LastName = "Roe", Tests = { new Test { Date = new DateTime(2024, 1, 2) } } },
                new PatientRecord { PatientId = "P-2", LastName = "Poe", FirstName = "Ann", Tests = { new Test { Date = new DateTime(2024, 1, 3) } } });

            Assert.Null(Run());

            var created = Stored("P-1");
            // A created patient keeps its test and is marked as just transferred.
            Assert.Equal(("Roe", 1, true), (created.LastName, created.Tests.Count, created.IsJustTransferred));
            var merged = Stored("P-2");
            // The merge keeps the existing record's Id and last name, takes the first name the
            // existing record lacked, adds the legacy test to make two, and marks the record as
            // transferred.
            Assert.Equal((existing.Id, "Doe", "Ann", 2, true), (merged.Id, merged.LastName, merged.FirstName, merged.Tests.Count, merged.IsJustTransferred));
        }

        [Fact]
        public void AFailureStopsTheRunWithItsMessageAndDeletesNoSource()
        {
            // Deletion is chosen, so the assertions show that a failed run keeps the sources
            // anyway.
            choice.IsDeleteSourceFilesSelected = true;
            Write(paths.AccountsPath, new List<Account> { new Account { AccountName = "anna" } }, true);
            // A plain-text screeners file cannot be decrypted, so the configuration section fails
            // after the accounts have been migrated.
            System.IO.File.WriteAllText(paths.ScreenersPath, "not encrypted");
            // Protocols belong to the device section, which comes after the failing one.
            Write(paths.ProtocolsPath, new List<Protocol> { new Protocol { Name = "Quick" } });

            var result = Run();

            var summary = new SummaryViewModel(new LogFileService());
            // The summary page gets the run's result under Summary and builds its error message
            // from it.
            summary.OnNavigatedTo(new NavigationContext(null, new Uri("SummaryView", UriKind.Relative), new NavigationParameters { { "Summary", result } }));
            Assert.Equal("Error while migrating Screeners.\n", summary.ErrorMessage);
            // Work done before the failure stays: anna's user remains.
            Assert.Contains(Adapter.GetUsers(), u => u.Name == "anna");
            // The run stopped before the device section, so no protocol list was written.
            Assert.Null(Adapter.GetSetting("ProtocolList"));
            // Every source file is still there although deletion was chosen.
            Assert.All(new[] { paths.AccountsPath, paths.ScreenersPath, paths.ProtocolsPath }, path => Assert.True(System.IO.File.Exists(path)));
        }

        [Fact]
        public void AFailedDeletionOfTheSourcesAfterASuccessIsReported()
        {
            choice.IsDeleteSourceFilesSelected = true;
            // Only protocols are written, so the run reaches the deletion of sources.
            Write(paths.ProtocolsPath, new List<Protocol> { new Protocol { Name = "Quick" } });

            var result = Run();

            // The protocols are migrated whatever happens to the deletion.
            Assert.Equal("Quick", Read<List<Protocol>>("ProtocolList").Single().Name);
            // The recycle bin is offered by .NET on Windows only; elsewhere the deletion fails.
            Assert.Equal(OperatingSystem.IsWindows(), result == null);
            // On Windows the source is gone and the result is null. Elsewhere the file stays and
            // the run returns a result.
            Assert.Equal(OperatingSystem.IsWindows(), !System.IO.File.Exists(paths.ProtocolsPath));
        }

        [Fact]
        public void DeletingSourcesTakesOnlyTheFilesOfTheChosenSections()
        {
            // Both files exist. Deselecting accounts means their file must survive Clear.
            Write(paths.AccountsPath, new List<Account>(), true);
            Write(paths.ProtocolsPath, new List<Protocol>());
            choice.IsAccountsSelected = false;
            // The services are built after the accounts were deselected.
            var services = Services();

            // Every service except the device one clears its sources, and each returned task is
            // waited on.
            services.Where(s => !(s is DeviceConfigurationMigrationService)).ToList().ForEach(s => s.Clear().Wait());
            // The device service's Clear is neither awaited nor waited on. Off Windows, its
            // exception is expected to be thrown before any task is returned.
            var deleting = Record.Exception(() => { services.OfType<DeviceConfigurationMigrationService>().Single().Clear(); });

            // The deselected accounts file is never deleted.
            Assert.True(System.IO.File.Exists(paths.AccountsPath));
            // The recycle bin the files are sent to is offered by .NET on Windows only.
            if (OperatingSystem.IsWindows())
            {
                Assert.False(System.IO.File.Exists(paths.ProtocolsPath));
            }
            else
            {
                Assert.IsType<PlatformNotSupportedException>(deleting);
            }
        }
    }
}

/*
 * Tests the main program's start and account handling against the test store: the initializer's
 * status reports and the permission groups it creates, what an account of the users group may open
 * and do, and what the feedback dialog logs and returns on success and failure. It also checks
 * when the migration is offered. Private helpers record progress reports, stand in for a feedback
 * server that fails, and supply a dynamic System.Windows.WindowState enum so that settings code
 * naming that WPF type can load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using DRATELIO.Common.FeedbackReportingService;
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;
using IA.Database.AtlasDatabase;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using Prism.Regions;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Main;
using Seldavex.Lordevan.Modules.Main.ViewModels;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.EditMode;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Translations.Properties;
using Xunit;

namespace Lordevan.Tests.Main
{
    /// <summary>
    /// The main program's start over the host platform stand-in, each test on its own store file.
    /// </summary>
    public class MainProgramTests : StoreTests
    {
        [Fact]
        public async Task TheStartConnectsTheSignedInUserAndCreatesThePermissionGroups()
        {
            // Collects each status the initializer reports through IProgress<string>.
            var statuses = new Statuses();
            var initializer = new Initializer(new IInitializable[]
            {
                new AtlasDatabaseInitializer(EditModeService.Instance, () => new AccountCreatorService(new PermissionsRepository(AtlasDatabase.Adapter)))
            });

            // Only the database initializer runs, so its connecting message is the single status
            // expected.
            await initializer.Initialize(statuses);

            Assert.Equal(new[] { Strings.AtlasDatabaseInitializer_Initialize_Connecting_to_OtoAccess }, statuses);
            // The users group must hold exactly one permission entry, granting create, read and
            // update but not delete.
            var users = AtlasDatabase.Adapter.GetPermissionGroups().Single(g => g.Name == PermissionsRepository.UsersGroup).Permissions.Single();
            Assert.Equal((true, true, true, false), (users.Create, users.Read, users.Update, users.Delete));
        }

        [Fact]
        public void AnAccountOfTheUsersGroupMayEditButNotDeleteNorOpenTheAdministration()
        {
            // The permission groups are created first, so the current user can be moved into the
            // users group.
            new AccountCreatorService(new PermissionsRepository(Adapter)).CreateOrResetPermissions();
            var user = Adapter.CurrentUser;
            user.PermissionGroup = PermissionsRepository.UsersGroup;
            Adapter.UpdateUser(user);
            var regionManager = new TestRegionManager();

            var verifier = new AccountVerifierService(AtlasDatabase.Permissions);
            var switcher = new SegmentSwitcherService(regionManager, verifier);
            // Administration is asked for first and must be refused, so only the Devices switch
            // reaches the region manager.
            switcher.Switch(Segment.Administration);
            switcher.Switch(Segment.Devices);

            Assert.DoesNotContain(Segment.Administration, switcher.AvailableSegments);
            // TestRegionManager enumerates the region and view pairs it was asked to navigate. A
            // single Devices pair shows that the Administration switch navigated nowhere.
            Assert.Equal(new[] { (RegionNames.SegmentRegion, Seldavex.Lordevan.Modules.Devices.Module.MainView) }, regionManager);
            Assert.Equal((true, true, true), (verifier.CanCreatePatient, verifier.CanEditTests, verifier.CanAccessTestsSegment));
            Assert.Equal((false, false), (verifier.CanDeletePatients, verifier.CanDeleteTests));
        }

        [Fact]
        public async Task FeedbackIsKeptWithARatingAndItsFailureIsHandedBack()
        {
            var log = new MemoryAppender();
            var repository = (Hierarchy)LogManager.GetRepository(typeof(FeedbackReportingService).Assembly);
            // A memory appender on the feedback service assembly's log repository captures its
            // messages. The finally block removes it again.
            BasicConfigurator.Configure(repository, log);
            try
            {
                // A service built with version 9.8.7 succeeds. Its log line must carry that
                // version, the tracker's user and session IDs, and end with the rating, product
                // version and comment.
                Assert.Equal(true, (await SendFeedback(new FeedbackReportingService("key", "9.8.7", "user", "session")))["Success"]);
                Assert.Contains(log.GetEvents(), e => e.RenderedMessage.Contains($"version 9.8.7, user {Tracker.Instance.UserId}, session {Tracker.Instance.SessionId}") && e.RenderedMessage.EndsWith("rating 4, ProductVersion="
                    + Seldavex.Lordevan.Utilities.ApplicationInfo.ProductVersion + ", comment: Starts fine"));

                var failing = new FailingFeedbackService();
                // The tracker is initialized before the failing send and reset in finally with a
                // null collector and a false callback.
                Tracker.Init(new ApplicationInsightsTelemetryCollector("key", "9.8.7", new WpfEnvironment()), () => true);
                Assert.Equal(false, (await SendFeedback(failing))["Success"]);
                Assert.Equal((4, "Starts fine", Seldavex.Lordevan.Utilities.ApplicationInfo.ProductVersion), failing.Sent);
                // The failure's exception is logged, identified here by its message.
                Assert.Contains(log.GetEvents(), e => e.ExceptionObject?.Message == "No server");
            }
            finally
            {
                Tracker.Init(null, () => false);
                repository.Root.RemoveAppender(log);
            }
        }

        /// <summary>
        /// Rates 4 with a comment and sends; the dialog's result.
        /// </summary>
        private static async Task<NavigationParameters> SendFeedback(IFeedbackReportingService service)
        {
            var viewModel = new FeedbackViewModel(service);
            var closed = false;
            viewModel.RequestClose = () => closed = true;
            // Nothing is rated yet, so sending is not allowed.
            Assert.False(viewModel.CanSend);

            viewModel.Rating = 4;
            viewModel.Comment = "Starts fine";
            // The dialog asks to close after sending, whether or not the service succeeded. Its
            // Result carries the Success flag that the callers read.
            await viewModel.SendCommand.Execute();

            Assert.True(closed);
            return viewModel.Result;
        }

        [Fact]
        public void TheMigrationIsOfferedOnlyWhenLegacyDataIsThere()
        {
            // Must run before MigrationToolHelper reaches the settings that name WPF's
            // WindowState.
            WindowStateType.Provide();
            // The helper's paths; on this system their backslashes are part of the names.
            var tool = Path.Combine(AppContext.BaseDirectory, "Migration\\MigrationTool.exe");
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HearSIM\\");
            var legacyFiles = new[] { "Accounts.bin", "Screeners.bin", "RiskFactors.txt", "Facilities.txt", "Protocols.txt", "DeviceOptions.txt", "ReportHeader.txt", "Database.sdf" }
                .Select(name => Path.Combine(folder, name)).ToArray();
            // ProgramDataFiles is given every path the test writes, the tool included.
            using (new ProgramDataFiles(legacyFiles.Append(tool).ToArray()))
            {
                Directory.CreateDirectory(folder);
                // No legacy files while the tool exists: this shows the tool alone is not enough
                // to offer the migration.
                Array.ForEach(legacyFiles, File.Delete);
                File.WriteAllText(tool, string.Empty);
                Assert.False(MigrationToolHelper.IsMigrationAvailable());

                // A single legacy file, Screeners.bin, is enough to offer it.
                File.WriteAllText(legacyFiles[1], string.Empty);
                Assert.True(MigrationToolHelper.IsMigrationAvailable());
            }
        }

        /// <summary>
        /// Records each reported status in order, so the list can be compared directly.
        /// </summary>
        private class Statuses : List<string>, IProgress<string>
        {
            public void Report(string value) => Add(value);
        }

        private class FailingFeedbackService : IFeedbackReportingService
        {
            /// <summary>
            /// Keeps what the view model passed, so the test can compare rating, comment and the
            /// ProductVersion property.
            /// </summary>
            public (int, string, string) Sent { get; private set; }

            public Task<(bool success, Exception exception)> SendAsync(int rating, string comment, IDictionary<string, string> additionalProperties, string userId, string sessionId)
            {
                Sent = (rating, comment, additionalProperties["ProductVersion"]);
                // Reports failure with an exception instead of throwing. Its message is what the
                // log assertion looks for.
                return Task.FromResult<(bool, Exception)>((false, new InvalidOperationException("No server")));
            }
        }

        /// <summary>
        /// The main module's settings hold the window state, a WPF type that does not run here: the settings class
        /// reads every setting's type, so an enum of that name stands in for WPF's.
        /// </summary>
        private static class WindowStateType
        {
            /// <summary>
            /// Lazy, so the dynamic assembly and its resolve handler are created once per process,
            /// however many tests call Provide.
            /// </summary>
            private static readonly Lazy<Assembly> PresentationFramework = new Lazy<Assembly>(() =>
            {
                var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                // A public int-backed enum with WPF's full type name and one member, Normal = 0.
                var windowState = assembly.DefineDynamicModule("PresentationFramework").DefineEnum("System.Windows.WindowState", TypeAttributes.Public, typeof(int));
                windowState.DefineLiteral("Normal", 0);
                windowState.CreateType();
                // Answers a load request for PresentationFramework, whatever version it names,
                // with the dynamic assembly. Any other name returns null, so normal resolution
                // goes on.
                AppDomain.CurrentDomain.AssemblyResolve += (_, args) => args.Name.StartsWith("PresentationFramework,") ? assembly : null;
                return assembly;
            });

            /// <summary>
            /// Reading Value forces the one-time setup. Later calls do nothing.
            /// </summary>
            public static void Provide() => _ = PresentationFramework.Value;
        }
    }
}

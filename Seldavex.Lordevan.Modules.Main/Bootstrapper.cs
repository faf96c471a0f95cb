/*
 * Prepares a Prism WPF application on a Unity container. Prism's UnityBootstrapper calls these
 * overrides in a fixed order: CreateLogger and CreateModuleCatalog, then ConfigureContainer, then
 * CreateShell and InitializeShell, and finally InitializeModules. Each later step resolves what
 * ConfigureContainer registered. Most services are container-controlled singletons, built the
 * first time they are resolved. Settings are stored either in files under a HearSIM folder in the
 * common application data directory or in SettingsRepository objects over the Atlas adapter. After
 * the modules load, the UI culture is set, shutdown hooks are attached, and the root region is
 * sent to the initializing view.
 */
using Seldavex.Lordevan.Modules.Main.Views;
using Seldavex.Lordevan.Modules.Tests;
using Prism.Logging;
using Prism.Unity;
using System;
using System.Windows;
using Seldavex.Lordevan.Devices.Eris;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Utilities;
using Seldavex.Lordevan.Modules.Devices.ErisProtocols;
using Prism.Mvvm;
using Prism.Regions;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.TestsPresenting;
using DRATELIO.Common.FeedbackReportingService;
using IA.Atlas.Adapter;
using Prism.Modularity;
using DRATELIO.Common.AutoUpdateService;
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.ER36;
using SELDAVEX.Common.DatabaseInterface;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Devices.MB11;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.EditMode;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.Services.Print;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Export.HiTrack;
using Seldavex.Lordevan.Services.Configuration;
using Seldavex.Lordevan.Atlas.Licensing;
using Seldavex.Lordevan.Services.Integration;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.Unassigned;
using Seldavex.Lordevan.Services.Updates;
using Seldavex.Lordevan.Services.Upload;
using FileHelpers;
using Seldavex.Lordevan.Services.Import;
using IA.Atlas.Interface;
using Seldavex.Lordevan.Translations;
using DRATELIO.Common.Logging.Interface;
using DRATELIO.Common.WpfPrinting;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using ImportService = Seldavex.Lordevan.Services.Patients.Import.ImportService;
using IntroducedRiskFactorListService = Seldavex.Lordevan.Services.Configuration.IntroducedRiskFactorListService;
using RiskFactorDefaultingListService = Seldavex.Lordevan.Services.Configuration.RiskFactorDefaultingListService;

namespace Seldavex.Lordevan.Modules.Main
{
	/// <summary>
	/// Prism calls each override below once during startup, and the Container property is shared by
	/// all of them.
	/// </summary>
	public class Bootstrapper : UnityBootstrapper
	{
		/// <summary>
		/// The same key is passed both to the telemetry collector and to the feedback reporting
		/// service, so both report to one Application Insights resource.
		/// </summary>
		private const string ApplicationInsightsSubscriptionKey = "<application-insights-key>";

		/// <summary>
		/// Prism calls this before the container exists, so the logger cannot be resolved from the
		/// container and is created directly.
		/// </summary>
		protected override ILoggerFacade CreateLogger()
		{
			return new Log4NetLogger();
		}

		/// <summary>
		/// Resolving the shell through the container lets Unity inject its constructor
		/// dependencies; this works only because Prism calls CreateShell after ConfigureContainer.
		/// </summary>
		protected override DependencyObject CreateShell() => Container.Resolve<ShellView>();

		protected override void InitializeShell()
		{
			base.InitializeShell();

			// The cast assumes the shell is a Window; a shell of any other DependencyObject type
			// would throw InvalidCastException here.
			Application.Current.MainWindow = (Window)Shell;
			Application.Current.MainWindow?.Show();
			// The Closing handler is attached only when a main window exists; a null shell leaves
			// the application without it.
			if (Application.Current.MainWindow == null)
			{
				return;
			}

			Application.Current.MainWindow.Closing += MainWindow_Closing;
		}

		/// <summary>
		/// IAtlasAdapter is registered as a transient factory, so this resolve reads
		/// AtlasDatabase.Adapter as it is at closing time. When it is non-null the window closes
		/// normally; when it is null, Environment.Exit(0) ends the process at once with exit code
		/// 0.
		/// </summary>
		private void MainWindow_Closing(object sender, CancelEventArgs args)
		{
			if (Container.Resolve<IAtlasAdapter>() != null)
			{
				return;
			}
			Environment.Exit(0);
		}

		/// <summary>
		/// Several registrations below call Container.Resolve or ResolveAll at once rather than on
		/// first use, so each one's dependencies must be registered above it. Moving a registration
		/// below its first eager use makes that use fail or leave it out.
		/// </summary>
		protected override void ConfigureContainer()
		{
			// The base registers Prism's own services, such as the region manager, which
			// InitializeModules resolves later.
			base.ConfigureContainer();

			// With this factory, views auto-wired by Prism's ViewModelLocator get view models
			// built by Unity, so constructor dependencies are injected and the singletons
			// registered here are shared.
			ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));

			// Protocol files are looked up in a Protocols folder next to the executable, not in
			// the per-machine data folder.
			var protocols = new ProtocolDirectory {Path = System.IO.Path.Combine(AppContext.BaseDirectory, "Protocols")};
			Container.RegisterInstance(protocols);

			// Every local data file shares this folder. For example, with the common application
			// data folder at C:\ProgramData the settings file becomes
			// C:\ProgramData\HearSIM\settings.xml.
			string hearSimFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HearSIM\\");
			string testSearchParametersFile = System.IO.Path.Combine(hearSimFolder, "TestSearchParameters.txt");
			string automaticExportFile = System.IO.Path.Combine(hearSimFolder, "AutomaticExport.txt");
			string manualExportFile = System.IO.Path.Combine(hearSimFolder, "ManualExport.txt");
			string deviceLogFolder = System.IO.Path.Combine(hearSimFolder, "DeviceLogs");
			string unassignedDatabaseFile = System.IO.Path.Combine(hearSimFolder, "Unassigned.db");
			string applicationSettingsFile = System.IO.Path.Combine(hearSimFolder, "settings.xml");
			string updateInfoFile = System.IO.Path.Combine(hearSimFolder, "updateinfo.release.crypted");

			// The context is captured on the thread running ConfigureContainer, and every consumer
			// receives this one instance.
			Container.RegisterInstance(SynchronizationContext.Current);
			// Local settings are XML-serialized to settings.xml in the HearSIM folder, with one
			// serializer for the whole application.
			Container.RegisterType<IPersistent<LocalSettings>, XmlSerializer<LocalSettings>>(
				new ContainerControlledLifetimeManager(),
				new InjectionConstructor(new File(applicationSettingsFile, new FileAccess()))
			);
			// The Resolve inside InjectionConstructor runs now, during registration, so the
			// settings serializer singleton is created here. Later resolves of
			// IPersistent<LocalSettings> return that same instance.
			Container.RegisterType<LocalSettingsService>(
				new ContainerControlledLifetimeManager(),
				new InjectionConstructor(Container.Resolve<IPersistent<LocalSettings>>())
			);

			// Update state is JSON-serialized into an encrypted file instead of plain XML like the
			// other local files.
			Container.RegisterType<IPersistent<AutomaticUpdateService.Data>, JsonSerializer<AutomaticUpdateService.Data>>(
				new ContainerControlledLifetimeManager(),
				new InjectionConstructor(new CryptedFile(updateInfoFile))
			);

			// The second argument is a lambda, so LocalSettingsService is resolved and
			// AllowUsageStatistics is read each time the tracker invokes it, not once at startup.
			Tracker.Init(new ApplicationInsightsTelemetryCollector(
					ApplicationInsightsSubscriptionKey,
					ApplicationInfo.ProductVersion,
					new WpfEnvironment()
				),
				() => Container.Resolve<LocalSettingsService>().Settings.AllowUsageStatistics
			);
			// Both calls use Tracker.Instance, so they must stay after Tracker.Init.
			WindowsInfo.TrackWindowsInfo(Tracker.Instance);
			Tracker.Instance.TrackTrace($"Software version: {ApplicationInfo.AssemblyVersion}");

			// Notifications
			var notificationService = new NotificationService();
			Container.RegisterInstance<INotificationService>(notificationService);

			// Internet Client
			Container.RegisterType<IInternetClient, InternetClient>();

			// The feedback service takes the tracker's user and session IDs, so feedback reports
			// line up with the telemetry session; this also requires Tracker.Init to have run
			// first.
			var feedbackReportingService = new FeedbackReportingService(
				ApplicationInsightsSubscriptionKey,
				ApplicationInfo.ProductVersion,
				Tracker.Instance.UserId,
				Tracker.Instance.SessionId
			);
			Container.RegisterInstance<IFeedbackReportingService>(feedbackReportingService);

			// Declaring the variable as IAutoUpdateService makes the generic RegisterInstance
			// register it under that interface, which is the type the AutomaticUpdateService
			// constructor call resolves next. Its exceptions are forwarded to telemetry.
			IAutoUpdateService autoUpdateService = new AutoUpdateService();
			autoUpdateService.ExceptionOccurred += (_, e) => { Tracker.Instance.TrackException(e); };
			Container.RegisterInstance(autoUpdateService);
			// Built by hand from already registered singletons, so it must follow the
			// registrations of its three dependencies.
			var automaticUpdateService = new AutomaticUpdateService(
				Container.Resolve<IPersistent<AutomaticUpdateService.Data>>(),
				Container.Resolve<IAutoUpdateService>(),
				Container.Resolve<INotificationService>()
			);
			Container.RegisterInstance<IAutomaticUpdateService>(automaticUpdateService);

			// ResolveAll runs inside the factory, on the first resolve of Initializer, so it
			// collects every named IInitializable registered by then, including ones registered
			// after this line.
			Container.RegisterType<Initializer>(new ContainerControlledLifetimeManager(),
				new InjectionFactory(container => new Initializer(container.ResolveAll<IInitializable>())));

			// The views are registered under the ViewNames keys; InitializingView is the name
			// navigated to at the end of InitializeModules.
			Container.RegisterView<InitializingView>(ViewNames.InitializingView);
			Container.RegisterView<MainView>(ViewNames.MainView);
			Container.RegisterView<NavigationDrawerView>(ViewNames.NavigationDrawerView);
			Container.RegisterView<PrintView>(ViewNames.PrintView);
			Container.RegisterView<FeedbackView>(ViewNames.FeedbackView);

			// The registration is named because Unity's ResolveAll returns only named
			// registrations; without a name the Initializer would not receive it.
			Container.RegisterType<IInitializable, AtlasDatabaseInitializer>("AtlasInitializer",
				new ContainerControlledLifetimeManager());

			// These four factories have no lifetime manager, so each resolve reads the static
			// AtlasDatabase property again. A consumer keeps whatever value existed when it was
			// constructed; IExaminer, for example, is the examiner selected at that moment.
			Container.RegisterType<IDatabase>(new InjectionFactory(
				container => IA.Database.AtlasDatabase.AtlasDatabase.Instance
			));

			Container.RegisterType<IAtlasAdapter>(new InjectionFactory(
				container => IA.Database.AtlasDatabase.AtlasDatabase.Adapter
			));

			Container.RegisterType<IPermissions>(new InjectionFactory(
				container => IA.Database.AtlasDatabase.AtlasDatabase.Permissions
			));

			Container.RegisterType<IExaminer>(new InjectionFactory(
				container => IA.Database.AtlasDatabase.AtlasDatabase.Instance.SelectedExaminer
			));

			Container.RegisterType<IPermissionsRepository, PermissionsRepository>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IAccountCreatorService, AccountCreatorService>(new ContainerControlledLifetimeManager());

			// DbLog is a singleton built on the first resolve, so it keeps the adapter returned at
			// that time.
			Container.RegisterType<IDbLog>(new ContainerControlledLifetimeManager(), new InjectionFactory(
				container => new DbLog(container.Resolve<IAtlasAdapter>())
			));
			Container.RegisterType<IDbLogService, DbLogService>(new ContainerControlledLifetimeManager());
			// Listing parameter types makes Unity use the constructor with exactly that signature
			// and resolve each argument from the container.
			Container.RegisterType<IAuditLogService, AuditLogService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IDbLog), typeof(IAtlasAdapter)));

			Container.RegisterType<SegmentSwitcherService>(new ContainerControlledLifetimeManager());

			// IFileAccess is transient, while the file-backed registrations in this method
			// construct their own FileAccess objects directly.
			Container.RegisterType<IFileAccess, FileAccess>();

			// Both Eris and Puncak use the same factory class and differ only by DeviceFamily.
			// Distinct names keep them as two registrations, so ResolveAll returns both, plus the
			// ER36 factory, which has no constructor arguments.
			Container.RegisterType<IDeviceFactory, Seldavex.Lordevan.Devices.Eris.DeviceFactory>("ErisDeviceFactory", new ContainerControlledLifetimeManager(), new InjectionConstructor(DeviceFamily.Eris, new FileAccess(), deviceLogFolder));
			Container.RegisterType<IDeviceFactory, Seldavex.Lordevan.Devices.Eris.DeviceFactory>("PuncakDeviceFactory", new ContainerControlledLifetimeManager(), new InjectionConstructor(DeviceFamily.Puncak, new FileAccess(), deviceLogFolder));
			Container.RegisterType<IDeviceFactory, Seldavex.Lordevan.Devices.ER36.DeviceFactory>("ER36DeviceFactory", new ContainerControlledLifetimeManager());
			// DeviceService is built on its first resolve and receives the three named device
			// factories together with the device options and patient field list singletons.
			Container.RegisterType<IDeviceService>(new ContainerControlledLifetimeManager(),
				new InjectionFactory(container => new DeviceService(
					container.Resolve<DeviceOptionsService>(),
					container.Resolve<PatientFieldListService>(),
					container.ResolveAll<IDeviceFactory>()
				))
			);

			// Each parser is named, so the ResolveAll for TestDataParserService picks up all four.
			// The Eris parser class serves both the Eris and Puncak families.
			Container.RegisterType<IDataParser, Seldavex.Lordevan.Devices.Eris.DataParser>("Eris",
				new ContainerControlledLifetimeManager(), new InjectionConstructor(DeviceFamily.Eris));
			Container.RegisterType<IDataParser, Seldavex.Lordevan.Devices.Eris.DataParser>("Puncak",
				new ContainerControlledLifetimeManager(), new InjectionConstructor(DeviceFamily.Puncak));
			Container.RegisterType<IDataParser, Seldavex.Lordevan.Devices.ER36.DataParser>("ER36",
				new ContainerControlledLifetimeManager());
			Container.RegisterType<IDataParser, Seldavex.Lordevan.Devices.MB11.DataParser>("MB11",
				new ContainerControlledLifetimeManager());

			// Unassigned tests are kept in a local database file in the HearSIM folder, separate
			// from the Atlas database.
			Container.RegisterType<IUnassignedTestsDataStore, UnassignedTestsDataStore>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(unassignedDatabaseFile));

			// SettingsRepository receives the Atlas adapter and a name string. The same pattern
			// repeats below with a distinct string for each persisted type.
			Container.RegisterType<IPersistent<List<FileFormatOption>>, SettingsRepository<List<FileFormatOption>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "FileFormatOptionList"));
			// The three-argument factory form ignores type and name and builds the provider from
			// the file format repository singleton.
			Container.RegisterType<FileFormatProvider>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) =>
					new FileFormatProvider(container.Resolve<IPersistent<List<FileFormatOption>>>())
				));

			Container.RegisterType<IPatientRepository, PatientRepository>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ISessionRepository, SessionRepository>(new ContainerControlledLifetimeManager());

			Container.RegisterType<IPatientDataStore, PatientDataStore>(new ContainerControlledLifetimeManager());
			// View models that take the concrete store get the same instance.
			Container.RegisterType<PatientDataStore>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ITestQuery, TestQuery>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ISqlAccess, SqlAccess>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IPatientQuery, PatientQuery>(new ContainerControlledLifetimeManager());

			// The alias at the top of the file makes this the ImportService from
			// Services.Patients.Import, not the one in Services.Import.
			Container.RegisterType<ImportService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<IPatientListService, PatientListService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<IImageService, ImageService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<PatientRecordService>(new ContainerControlledLifetimeManager());
			
			// The edit mode service is a static singleton, so the container hands out that
			// existing instance and never builds its own.
			Container.RegisterInstance<IEditModeService>(EditModeService.Instance);

			Container.RegisterType<ITestListService, TestListService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<TestService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<PrintDialogInterface.IPrintDialogPresenter, PrintDialogPresenter>(new ContainerControlledLifetimeManager());


			Container.RegisterType<IAccountVerifierService, AccountVerifierService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<IReportConfigurationService, ReportConfigurationService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IPatientFiltering, PatientFiltering>(new ContainerControlledLifetimeManager());
			// The constructor taking IAtlasAdapter is chosen, and the adapter is resolved when
			// AtlasClientCommunication is first built.
			Container.RegisterType<IAtlasClientCommunication, AtlasClientCommunication>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter))
			);

			// PrintingServiceFactory.Create is called now, during container setup, and its result
			// is shared by every consumer.
			Container.RegisterInstance<IPrintingService>(
				PrintingServiceFactory.Create()
			);

			// Database

			Container.RegisterType<IPersistent<List<Screener>>, SettingsRepository<List<Screener>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "ScreenerList"));

			// This registration is named, so only a resolve by the name IntroducedRiskFactors
			// finds it, as IntroducedRiskFactorListService's factory does; an unnamed resolve of
			// this type would not reach it.
			Container.RegisterType<IPersistent<List<CodeTextBase>>, SettingsRepository<List<CodeTextBase>>>("IntroducedRiskFactors",
				new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(IAtlasAdapter), "IntroducedRiskFactorList"));

			Container.RegisterType<IPersistent<List<RiskFactorDescription>>, SettingsRepository<List<RiskFactorDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "RiskFactorDescriptionList"));
			Container.RegisterType<IPersistent<List<EthnicityDescription>>, SettingsRepository<List<EthnicityDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "EthnicityDescriptionList"));
			// Education levels have two stored entries: migration information and the description
			// list itself, each under its own name.
			Container.RegisterType<IPersistent<MigrationInformation<EducationLevelDescription>>, SettingsRepository<MigrationInformation<EducationLevelDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "EducationLevelMigration"));
			Container.RegisterType<IPersistent<List<EducationLevelDescription>>, SettingsRepository<List<EducationLevelDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "EducationLevelDescriptionList"));
			Container.RegisterType<IPersistent<List<InsuranceDescription>>, SettingsRepository<List<InsuranceDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "InsuranceDescriptionList"));
			Container.RegisterType<IPersistent<List<LanguageDescription>>, SettingsRepository<List<LanguageDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "LanguageDescriptionList"));
			Container.RegisterType<IPersistent<List<NurseryTypeDescription>>, SettingsRepository<List<NurseryTypeDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "NurseryTypeDescriptionList"));
			Container.RegisterType<IPersistent<List<RaceDescription>>, SettingsRepository<List<RaceDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "RaceDescriptionList"));
			Container.RegisterType<IPersistent<List<RelationshipDescription>>, SettingsRepository<List<RelationshipDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "RelationshipDescriptionList"));
			Container.RegisterType<IPersistent<List<Facility>>, SettingsRepository<List<Facility>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "FacilityList"));
			Container.RegisterType<IPersistent<List<PhysicianDescription>>, SettingsRepository<List<PhysicianDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "PhysicianDescriptionList"));
			Container.RegisterType<IPersistent<List<Protocol>>, SettingsRepository<List<Protocol>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "ProtocolList"));
			Container.RegisterType<IPersistent<DeviceOptions>, SettingsRepository<DeviceOptions>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "DeviceOptions"));
			Container.RegisterType<IPersistent<PatientFields>, SettingsRepository<PatientFields>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "PatientFields"));
			Container.RegisterType<IPersistent<List<PatientField>>, SettingsRepository<List<PatientField>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "PatientFieldList"));
			Container.RegisterType<IPersistent<List<PatientDetailField>>, SettingsRepository<List<PatientDetailField>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "PatientDetailFields"));
			Container.RegisterType<IPersistent<ReportConfigurationService.Data>, SettingsRepository<ReportConfigurationService.Data>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "ReportConfigurationServiceData"));
			// Automatic export, manual export and test search settings live in XML files in the
			// local HearSIM folder, not in the Atlas database.
			Container.RegisterType<IPersistent<AutomaticExportService.Data>, XmlSerializer<AutomaticExportService.Data>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(new File( automaticExportFile, new FileAccess()))
			);
			Container.RegisterType<IPersistent<ManualExportService.Data>, XmlSerializer<ManualExportService.Data>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(new File( manualExportFile, new FileAccess()))
			);
			Container.RegisterType<IPersistent<BitmapFileFromAtlas.Data>, SettingsRepository<BitmapFileFromAtlas.Data>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "BitmapFileFromAtlasData"));

			Container.RegisterType<IPersistent<TestSearchParameters>, XmlSerializer<TestSearchParameters>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(new File( testSearchParametersFile, new FileAccess()))
			);

			// The static list is built once, at registration, from the HiTrackVisualOralLanguage
			// table, with each key as Code and each value as Text.
			Container.RegisterType<IPersistent<List<VisualOralLanguageDescription>>, StaticValueProvider<List<VisualOralLanguageDescription>>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(HiTrackVisualOralLanguage.VisualOralLanguages.Select(s => new VisualOralLanguageDescription { Code = s.Key, Text = s.Value }).ToList()));

			Container.RegisterType<IBitmapFile, BitmapFileFromAtlas>(new ContainerControlledLifetimeManager());

			// These three list services are built by constructor injection and rely on the
			// matching IPersistent list registrations above.
			Container.RegisterType<ListService<Screener>>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ListService<Facility>>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ListService<Protocol>>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IntroducedRiskFactorListService>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) =>
					new IntroducedRiskFactorListService(container.Resolve<IPersistent<List<CodeTextBase>>>("IntroducedRiskFactors"))));
			// The defaults keep only the text of each HiTrack risk factor. The introduced risk
			// factor service is resolved as the third argument, so both list singletons exist once
			// this one is built.
			Container.RegisterType<RiskFactorDefaultingListService>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) =>
					new RiskFactorDefaultingListService(container.Resolve<IPersistent<List<RiskFactorDescription>>>(),
						HiTrackRiskFactor.RiskFactors.Select(s => new RiskFactorDescription { Text = s.Value }).ToList(),
						container.Resolve<IntroducedRiskFactorListService>())));
			// The key is ListService<EthnicityDescription>, but the factory returns a
			// DefaultingListService that combines the stored list with the HiTrack ethnicity texts
			// as defaults.
			Container.RegisterType<ListService<EthnicityDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) =>
					new DefaultingListService<EthnicityDescription>(container.Resolve<IPersistent<List<EthnicityDescription>>>(),
						HiTrackEthnicity.Ethnicities.Values.Select(s => new EthnicityDescription { Text = s }).ToList())
				));
			// The current and the obsolete HiTrack education levels are both passed, together with
			// the stored migration information and a text-ordered comparison strategy.
			Container.RegisterType<ListMigrationService<EducationLevelDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name)
					=> new ListMigrationService<EducationLevelDescription>(
						container.Resolve<IPersistent<MigrationInformation<EducationLevelDescription>>>(),
						HiTrackEducationLevel.EducationLevels.Values.Select(s => new EducationLevelDescription { Text = s }).ToList(),
						HiTrackEducationLevel.ObsoleteEducationLevels.Values.Select(s => new EducationLevelDescription { Text = s }).ToList(),
						CompareStrategy.OrderByText
					)));
			// Unlike the other defaulting services, this one also takes the education level
			// migration service, which is therefore created on the first resolve of this list.
			Container.RegisterType<ListService<EducationLevelDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) =>
					new DefaultingListService<EducationLevelDescription>(
						container.Resolve<IPersistent<List<EducationLevelDescription>>>(),
						HiTrackEducationLevel.EducationLevels.Values.Select(s => new EducationLevelDescription { Text = s }).ToList(),
						container.Resolve<ListMigrationService<EducationLevelDescription>>())));
			Container.RegisterType<ListService<InsuranceDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new DefaultingListService<InsuranceDescription>(
					container.Resolve<IPersistent<List<InsuranceDescription>>>(),
					HiTrackInsurance.Insurances.Values.Select(s => new InsuranceDescription { Text = s }).ToList()
				)));
			Container.RegisterType<ListService<LanguageDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new DefaultingListService<LanguageDescription>(
					container.Resolve<IPersistent<List<LanguageDescription>>>(),
					HiTrackLanguage.Languages.Values.Select(s => new LanguageDescription { Text = s }).ToList()
				)));
			Container.RegisterType<ListService<NurseryTypeDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new DefaultingListService<NurseryTypeDescription>(
					container.Resolve<IPersistent<List<NurseryTypeDescription>>>(),
					HiTrackNurseryType.NurseryTypes.Values.Select(s => new NurseryTypeDescription { Text = s }).ToList()
				)));
			Container.RegisterType<ListService<RaceDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new DefaultingListService<RaceDescription>(
					container.Resolve<IPersistent<List<RaceDescription>>>(),
					HiTrackRace.Races.Values.Select(s => new RaceDescription { Text = s }).ToList()
				)));
			// Relationships are stored as tuples, and only their second item becomes the
			// description text.
			Container.RegisterType<ListService<RelationshipDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new DefaultingListService<RelationshipDescription>(
					container.Resolve<IPersistent<List<RelationshipDescription>>>(),
					HiTrackRelationship.Relationships.Select(s => new RelationshipDescription { Text = s.Item2 }).ToList()
				)));
			// The defaults come from a physician query on the patient data store made on the first
			// resolve, so they reflect the physicians stored at that time.
			Container.RegisterType<ListService<PhysicianDescription>>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new DefaultingListService<PhysicianDescription>(
					container.Resolve<IPersistent<List<PhysicianDescription>>>(),
					container.Resolve<IPatientDataStore>().QueryPhysicians().Select(s => new PhysicianDescription { Text = s }).ToList()
				)));
			// The DeviceService factory resolves this list service, so building DeviceService also
			// builds PatientFieldsService and this singleton.
			Container.RegisterType<PatientFieldListService>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new PatientFieldListService(
					container.Resolve<IPersistent<List<PatientField>>>(),
					container.Resolve<PatientFieldsService>()
				)));
			Container.RegisterType<PatientDetailFieldListService>(new ContainerControlledLifetimeManager(),
				new InjectionFactory((container, type, name) => new PatientDetailFieldListService(
					container.Resolve<IPersistent<List<PatientDetailField>>>(),
					container.Resolve<PatientFieldListService>()
				)));
			// Unity 5 takes no factory on a type mapping, so each list service above is registered as
			// one type, and the other name it is resolved by leads to that same instance.
			Container.RegisterType(typeof(DefaultingListService<>), new InjectionFactory((container, type, name) => container.Resolve(type.BaseType)));
			// These three mappings add no lifetime themselves; resolving the base type goes on to
			// the concrete service's own singleton registration above.
			Container.RegisterType<ListService<RiskFactorDescription>, RiskFactorDefaultingListService>();
			Container.RegisterType<ListService<PatientField>, PatientFieldListService>();
			Container.RegisterType<ListService<PatientDetailField>, PatientDetailFieldListService>();
			// With no lifetime manager this list service is transient: each resolve builds a new
			// one over the shared static value provider.
			Container.RegisterType<ListService<VisualOralLanguageDescription>>();

			// DeviceService resolves DeviceOptionsService in its factory, so both receive this
			// single instance.
			Container.RegisterType<DeviceOptionsService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<PatientFieldsService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<IPersistent<ExportSettingsService.Data>, SettingsRepository<ExportSettingsService.Data>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "ExportSettings"));
			Container.RegisterType<ExportSettingsService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IPersistent<ExportSettingsService.Data>))
			);
			// Unity picks the ExportService constructor whose parameters match these eleven types,
			// in this order, and resolves each. A change to that constructor's signature needs the
			// same change here, or resolution fails.
			Container.RegisterType<ExportService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(ExportSettingsService), typeof(ITestListService), typeof(IPatientListService), typeof(UploadServiceProvider), typeof(ListService<Screener>), typeof(ListService<Facility>), typeof(ListService<PatientDetailField>), typeof(ListService<PhysicianDescription>), typeof(ListService<InsuranceDescription>), typeof(ListService<RaceDescription>), typeof(ListService<NurseryTypeDescription>))
			);
			// The CommonDocuments path is read once, here, and passed as the third constructor
			// argument.
			Container.RegisterType<IAutomaticExportService, AutomaticExportService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IPersistent<AutomaticExportService.Data>), typeof(ExportService), Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments))
			);

			// The user's Personal (documents) folder is read at registration and passed to the
			// manual export service.
			Container.RegisterType<ManualExportService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IPersistent<ManualExportService.Data>), Environment.GetFolderPath(Environment.SpecialFolder.Personal))
			);

			// Tests
			Container.RegisterType<TestDataParserService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(Container.ResolveAll<IDataParser>()));

			// The file engine reads HiTrack import files as UTF-8, and a single engine is shared
			// by the HiTrack reader.
			Container.RegisterType<FileHelperAsyncEngine<HiTrackImportFilePatient>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(System.Text.Encoding.UTF8));
			Container.RegisterType<IImportFileReader, XmlImportFileReader>("XmlImportFileReader", new ContainerControlledLifetimeManager());
			// The engine is resolved now and passed into the reader's constructor.
			Container.RegisterType<IImportFileReader, HiTrackImportFileReader>("HiTrackImportFileReader", new ContainerControlledLifetimeManager(),
				new InjectionConstructor(Container.Resolve<FileHelperAsyncEngine<HiTrackImportFilePatient>>()));
			// Both named readers are resolved here, during registration, so any reader registered
			// later is not included.
			Container.RegisterType<ImportFilePatientDataStore>(new ContainerControlledLifetimeManager(), new InjectionConstructor(Container.ResolveAll<IImportFileReader>()));

			// Upload
			Container.RegisterType<IUploadLoggingService, UploadLoggingService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IDbLog), typeof(IAtlasAdapter)));
			// FTP and WebDAV settings go through EncryptedSettingsRepository instead of the plain
			// SettingsRepository used for the lists.
			Container.RegisterType<IPersistent<FtpUploadService.FtpData>, EncryptedSettingsRepository<FtpUploadService.FtpData>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "FtpUploadSettings"));
			Container.RegisterType<FtpUploadService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IPersistent<FtpUploadService.FtpData>), typeof(IUploadLoggingService)));
			Container.RegisterType<IPersistent<WebDavUploadService.WebDavData>, EncryptedSettingsRepository<WebDavUploadService.WebDavData>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "WebDavUploadSettings"));
			Container.RegisterType<WebDavUploadService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IPersistent<WebDavUploadService.WebDavData>), typeof(IUploadLoggingService)));
			// The provider combines both upload services, and ExportService receives it as its
			// fourth constructor argument.
			Container.RegisterType<UploadServiceProvider>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(FtpUploadService), typeof(WebDavUploadService)));

			// License
			Container.RegisterType<IPersistent<LicenseInformationService.Data>, EncryptedSettingsRepository<LicenseInformationService.Data>>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IAtlasAdapter), "LicenseInformation"));
			Container.RegisterType<LicenseInformationService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(IPersistent<LicenseInformationService.Data>)));
			Container.RegisterType<ILicenseService, LicenseService>(new ContainerControlledLifetimeManager(),
				new InjectionConstructor(typeof(LicenseInformationService)));

			// Misc
			Container.RegisterType<ILogger, Log4NetObservableLogger>();
			Container.RegisterType<TortugaIntegrationService>(new ContainerControlledLifetimeManager());
		}

		/// <summary>
		/// Each module is listed by full type name and assembly-qualified name, so Prism loads it
		/// from its assembly. No dependencies between modules are declared here.
		/// </summary>
		protected override IModuleCatalog CreateModuleCatalog()
		{
			var moduleCatalog = new ModuleCatalog();
			moduleCatalog.AddModule(new ModuleInfo(typeof(Seldavex.Lordevan.Modules.Dialog.Module).FullName,
				typeof(Seldavex.Lordevan.Modules.Dialog.Module).AssemblyQualifiedName));
			moduleCatalog.AddModule(new ModuleInfo(typeof(Seldavex.Lordevan.Modules.Configuration.Module).FullName,
				typeof(Seldavex.Lordevan.Modules.Configuration.Module).AssemblyQualifiedName));
			moduleCatalog.AddModule(new ModuleInfo(typeof(Seldavex.Lordevan.Modules.Patients.Module).FullName,
				typeof(Seldavex.Lordevan.Modules.Patients.Module).AssemblyQualifiedName));
			moduleCatalog.AddModule(new ModuleInfo(typeof(Seldavex.Lordevan.Modules.Devices.Module).FullName,
				typeof(Seldavex.Lordevan.Modules.Devices.Module).AssemblyQualifiedName));
			moduleCatalog.AddModule(new ModuleInfo(typeof(Seldavex.Lordevan.Modules.DeviceCommunication.Module).FullName,
				typeof(Seldavex.Lordevan.Modules.DeviceCommunication.Module).AssemblyQualifiedName));
			moduleCatalog.AddModule(new ModuleInfo(typeof(Seldavex.Lordevan.Modules.Tests.Module).FullName,
				typeof(Seldavex.Lordevan.Modules.Tests.Module).AssemblyQualifiedName));
			moduleCatalog.AddModule(new ModuleInfo(typeof(Seldavex.Lordevan.Modules.Administration.Module).FullName,
				typeof(Seldavex.Lordevan.Modules.Administration.Module).AssemblyQualifiedName));

			return moduleCatalog;
		}

		/// <summary>
		/// The base call initializes the catalog's modules first, so their registrations and views
		/// exist before navigation starts at the end of this method.
		/// </summary>
		protected override void InitializeModules()
		{
			base.InitializeModules();

			// A missing or non-string SelectedCulture entry falls back to the fallback culture.
			// The first trace logs this value before it is checked.
			string selectedCulture = ApplicationSettings.Load()["SelectedCulture"] as string ??
			                         TranslationHelper.FallbackCulture;
			Tracker.Instance.TrackTrace($"OA UI Culture: {selectedCulture}");
			// An unsupported stored value such as xx-YY is replaced by the fallback culture, and
			// the second trace logs the result.
			if (!TranslationHelper.SupportedCultures.Contains(selectedCulture))
			{
				selectedCulture = TranslationHelper.FallbackCulture;
			}

			// The new culture takes its language from the selected culture but keeps the current
			// culture's date and number formats. Those formats are read here, before the current
			// culture is replaced below.
			CultureInfo cultureInfo = new CultureInfo(selectedCulture)
			{
				DateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat,
				NumberFormat = CultureInfo.CurrentCulture.NumberFormat
			};
			// Setting the thread defaults as well makes threads created later use the same
			// culture, not only the current thread.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = cultureInfo;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;

			Tracker.Instance.TrackTrace($"UI culture: {selectedCulture}");

			// The device is disposed before the database disconnects, and the null-conditional
			// calls skip either step when its resolve returns null.
			Application.Current.Exit += delegate
			{
				// Disconnect hardware to un-hand the FTDI driver.
				Container.Resolve<IDeviceService>()?.DisposeDevice();

				Container.Resolve<IDatabase>()?.Disconnect();
			};
			// On an unhandled exception only the device is disposed; the database is left
			// connected.
			AppDomain.CurrentDomain.UnhandledException += delegate
			{
				Container.Resolve<IDeviceService>()?.DisposeDevice();
			};

			// Prism only calls InitializeModules after the shell and regions are set up, so the
			// root region can be navigated to the initializing view here.
			Container.Resolve<IRegionManager>().RequestNavigate(RegionNames.RootRegion, ViewNames.InitializingView,
				NavigationGuard.EnsureNavigation);
		}
	}
}

/*
 * Starts the migration application with Prism on a Unity container. Prism's bootstrapper calls the
 * overrides in its fixed order: logger, module catalog, container setup, shell creation and
 * display, then module initialization, after which the root region navigates to the initializing
 * view. ConfigureContainer registers file-backed serializers and adapter-backed settings
 * repositories side by side, plus database, parsing and logging services, almost all as container
 * singletons. Migration services are registered by name, and the ones that also need
 * initialization are exposed again as named IInitializable entries so the Initializer collects
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.Database;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Devices.Eris;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Services.Print;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Utilities;
using log4net;
using DRATELIO.Common.Tracking.Wpf;
using MigrationTool.Services;
using MigrationTool.Views;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Unity;
using IAccountCreatorService = Seldavex.Lordevan.Services.Accounts.IAccountCreatorService;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;
using File = Seldavex.Lordevan.Utilities.File;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;

namespace MigrationTool
{
    internal class Bootstrapper : UnityBootstrapper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Bootstrapper));

        /// <summary>
        /// Prism's own messages are routed to log4net through the adapter class defined in the next
        /// file.
        /// </summary>
        protected override ILoggerFacade CreateLogger()
        {
            return new Log4NetLogger();
        }

        protected override DependencyObject CreateShell()
        {
            // Resolving through the container lets ShellView receive its constructor dependencies
            // from the registrations made in ConfigureContainer.
            return Container.Resolve<ShellView>();
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();

            // If Shell is not a Window, the cast yields null and no main window is set or shown.
            Window mainWindow = Shell as Window;
            if (mainWindow != null)
            {
                Application.Current.MainWindow = mainWindow;
                Application.Current.MainWindow.Show();
            }
        }

        protected override void ConfigureContainer()
        {
            // The base call must run first: it registers Prism's default services, such as the
            // region manager, which the views and the navigation in InitializeModules rely on.
            base.ConfigureContainer();
            
            // Makes Prism's view-model locator build view models through the container, so their
            // constructor dependencies come from these registrations.
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));

            /*
             * Register dependecy injections.
             */
            
            Container.RegisterInstance(SynchronizationContext.Current);

            // Unity's ResolveAll returns only named registrations, so the Initializer receives
            // just the named IInitializable entries at the end of this method; the factory runs on
            // first resolve, after every registration exists.
            Container.RegisterType<Initializer>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(container => new Initializer(container.ResolveAll<IInitializable>())));
            
            // Views are registered as named object types so region navigation can create them from
            // the ViewNames strings; InitializingView must be here for the navigation in
            // InitializeModules.
            Container.RegisterView<InitializingView>(ViewNames.InitializingView);
            Container.RegisterView<MainView>(ViewNames.MainView);
            Container.RegisterView<MigratingView>(ViewNames.MigratingView);
            Container.RegisterView<SummaryView>(ViewNames.SummaryView);

            Tracker.Init(null, () => false);

            // The path service is rooted at a subfolder of the machine-wide application data
            // folder, passed as one combined path string.
            Container.RegisterType<IPathService, PathService>(
                new InjectionConstructor(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"HearSIM\"))
            );

            // Resolved during registration because the file paths below are read now and baked
            // into InjectionConstructor arguments, so each File object is created once here rather
            // than on each resolve.
            IPathService pathService = Container.Resolve<IPathService>();

            // A single shared UserChoice, so values set by one view are seen by every other
            // consumer.
            Container.RegisterType<UserChoice>(new ContainerControlledLifetimeManager());
			
            // One adapter instance backs every SettingsRepository, DbLog and AuditLogService
            // below. It is the main program's application, so the migrated settings are the ones
            // it reads.
            Container.RegisterType<IA.Atlas.Adapter.IAtlasAdapter, IA.Atlas.Adapter.AtlasAdapter>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor("9d990f36-c0c1-4c82-bbf2-43013cf017e4"));

            // ContainerControlledLifetimeManager makes each of these a singleton for the life of
            // the container.
            Container.RegisterType<IAtlasDatabaseService, AtlasDatabaseService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IPermissionsRepository, PermissionsRepository>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IAccountCreatorService, AccountCreatorService>(new ContainerControlledLifetimeManager());

            // Accounts map IPersistent to the encrypted file itself, unlike the other data kinds
            // below, whose IPersistent resolves to a SettingsRepository.
            Container.RegisterType<IPersistent<List<Account>>, Encryptor<List<Account>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new File(pathService.AccountsPath, new FileAccess())));

            // The file-backed Encryptor is registered by concrete type only, so code needing the
            // file must ask for Encryptor<List<Screener>>, while IPersistent<List<Screener>>
            // resolves to the repository on the next registration.
            Container.RegisterType<Encryptor<List<Screener>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new File(pathService.ScreenersPath, new FileAccess())));

            // Passing typeof(IAtlasAdapter) makes Unity resolve that type for the first
            // constructor argument, injecting the shared adapter singleton; the string is the key
            // under which the list is stored, so changing it changes where the data lands.
            Container.RegisterType<IPersistent<List<Screener>>, SettingsRepository<List<Screener>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IA.Atlas.Adapter.IAtlasAdapter), "ScreenerList"));

            Container.RegisterType<ListService<Screener>>(new ContainerControlledLifetimeManager());

            // Same pairing as screeners, with an XML serializer as the file-backed side.
            Container.RegisterType<XmlSerializer<List<Facility>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new File(pathService.FacilitiesPath, new FileAccess())));

            Container.RegisterType<IPersistent<List<Facility>>, SettingsRepository<List<Facility>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IA.Atlas.Adapter.IAtlasAdapter), "FacilityList"));

            Container.RegisterType<ListService<Facility>>(new ContainerControlledLifetimeManager());

            Container.RegisterType<XmlSerializer<List<RiskFactorDescription>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new File(pathService.RiskFactorsPath, new FileAccess())));

            Container.RegisterType<IPersistent<List<RiskFactorDescription>>, SettingsRepository<List<RiskFactorDescription>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IA.Atlas.Adapter.IAtlasAdapter), "RiskFactorDescriptionList"));

            Container.RegisterType<XmlSerializer<List<Protocol>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new File(pathService.ProtocolsPath, new FileAccess())));

            Container.RegisterType<IPersistent<List<Protocol>>, SettingsRepository<List<Protocol>>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IA.Atlas.Adapter.IAtlasAdapter), "ProtocolList"));

            Container.RegisterType<ListService<Protocol>>(new ContainerControlledLifetimeManager());

            Container.RegisterType<XmlSerializer<DeviceOptions>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new File(pathService.DeviceOptionsPath, new FileAccess())));

            Container.RegisterType<IPersistent<DeviceOptions>, SettingsRepository<DeviceOptions>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IA.Atlas.Adapter.IAtlasAdapter), "DeviceOptions"));

            Container.RegisterType<DeviceOptionsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IReportConfigurationService, ReportConfigurationService>(new ContainerControlledLifetimeManager());

            // Report configuration data follows the same file and repository pairing, using the
            // service's nested Data type.
            Container.RegisterType<XmlSerializer<ReportConfigurationService.Data>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new File(pathService.ReportHeaderPath, new FileAccess())));

            Container.RegisterType<IPersistent<ReportConfigurationService.Data>, SettingsRepository<ReportConfigurationService.Data>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IA.Atlas.Adapter.IAtlasAdapter), "ReportConfigurationServiceData"));
            
            // Bitmap data has a repository registration only, with no file-backed counterpart.
            Container.RegisterType<IPersistent<BitmapFileFromAtlas.Data>, SettingsRepository<BitmapFileFromAtlas.Data>>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IA.Atlas.Adapter.IAtlasAdapter), "BitmapFileFromAtlasData"));

            Container.RegisterType<IBitmapFile, BitmapFileFromAtlas>(new ContainerControlledLifetimeManager());

            // ConnectionInfo is built with the database path from the path service.
            Container.RegisterType<ConnectionInfo>(new ContainerControlledLifetimeManager(), new InjectionConstructor(pathService.DatabasePath));
            Container.RegisterType<ContextFactory>(new ContainerControlledLifetimeManager());

            Container.RegisterType<IPatientQuery, PatientQuery>(new ContainerControlledLifetimeManager());

            // Named "Eris" so the ResolveAll in the next registration includes it; an unnamed
            // registration would be left out.
            Container.RegisterType<IDataParser, DataParser>("Eris", new ContainerControlledLifetimeManager(), new InjectionConstructor(DeviceFamily.Eris));

            // The factory hands every named IDataParser to the service, so another device family
            // needs another named parser registration.
            Container.RegisterType<TestDataParserService>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(c => new TestDataParserService(c.ResolveAll<IDataParser>())));

            Container.RegisterType<IImageService, ImageService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISessionRepository, SessionRepository>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IPatientRepository, PatientRepository>(new ContainerControlledLifetimeManager());
            // Both PatientDataStore types are fully qualified because both namespaces are imported
            // and the short name would be ambiguous.
            Container.RegisterType<Seldavex.Lordevan.Database.PatientDataStore>(new ContainerControlledLifetimeManager());
            Container.RegisterType<Seldavex.Lordevan.Atlas.PatientDataStore>(new ContainerControlledLifetimeManager());
            
            Container.RegisterType<IMigratingNotificationService, MigratingNotificationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILogFileService, LogFileService>(new ContainerControlledLifetimeManager());
            // The factory builds DbLog with the shared adapter, so log entries go through the same
            // adapter as the settings.
            Container.RegisterType<IDbLog>(
                new ContainerControlledLifetimeManager(),
                new InjectionFactory(container => new DbLog(container.Resolve<IA.Atlas.Adapter.IAtlasAdapter>())));

            Container.RegisterType<IDbLogService, DbLogService>(new ContainerControlledLifetimeManager());

            // The typeof arguments select the constructor taking an IDbLog and an adapter and
            // resolve both from the container.
            Container.RegisterType<IAuditLogService, AuditLogService>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(typeof(IDbLog), typeof(IA.Atlas.Adapter.IAtlasAdapter)));

            /*
             * Register migration services.
             */

            Container.RegisterType<IMigrationService, AccountMigrationService>("AccountMigrationService", new ContainerControlledLifetimeManager());
            // Names let several IMigrationService registrations coexist; without names each would
            // replace the previous default mapping.
            Container.RegisterType<IMigrationService, ConfigurationMigrationService>("ConfigurationMigrationService", new ContainerControlledLifetimeManager());
            Container.RegisterType<IMigrationService, DeviceConfigurationMigrationService>("DeviceConfigurationMigrationService", new ContainerControlledLifetimeManager());
            Container.RegisterType<IMigrationService, ReportConfigurationMigrationService>("ReportConfigurationMigrationService", new ContainerControlledLifetimeManager());
            Container.RegisterType<IMigrationService, PatientsAndTestsMigrationService>("PatientsAndTestsMigrationService", new ContainerControlledLifetimeManager());

            // These names make the services visible to ResolveAll for the Initializer. Each
            // resolves the migration service singleton above, so the instance initialized is the
            // one that migrates. AccountMigrationService has no initializer entry.
            Container.RegisterType<IInitializable>("ConfigurationMigrationInitializer", new InjectionFactory(c => c.Resolve<IMigrationService>("ConfigurationMigrationService")));
            Container.RegisterType<IInitializable>("DeviceConfigurationMigrationInitializer", new InjectionFactory(c => c.Resolve<IMigrationService>("DeviceConfigurationMigrationService")));
            Container.RegisterType<IInitializable>("ReportConfigurationMigrationInitializer", new InjectionFactory(c => c.Resolve<IMigrationService>("ReportConfigurationMigrationService")));
            Container.RegisterType<IInitializable>("PatientsAndTestsMigrationInitializer", new InjectionFactory(c => c.Resolve<IMigrationService>("PatientsAndTestsMigrationService")));
        }

        /// <summary>
        /// The catalog holds one module, given by type name and assembly-qualified name.
        /// </summary>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            var moduleCatalog = new ModuleCatalog();
            moduleCatalog.AddModule(new ModuleInfo(typeof(Module).FullName, typeof(Module).AssemblyQualifiedName));
            return moduleCatalog;
        }

        protected override void InitializeModules()
        {
            // Modules are initialized first so their registrations exist before navigating; the
            // root region then shows InitializingView by the name registered in
            // ConfigureContainer.
            base.InitializeModules();
            Container.Resolve<IRegionManager>().RequestNavigate(RegionNames.RootRegion, ViewNames.InitializingView);
        }
    }

    internal static class UnityExtensions
    {
        /// <summary>
        /// Registering under object with a name matches how Prism's Unity navigation resolves a
        /// view from its name string; T gets no lifetime manager, so it is transient.
        /// </summary>
        public static void RegisterView<T>(this IUnityContainer container, string name)
        {
            container.RegisterType<object, T>(name);
        }
    }
}

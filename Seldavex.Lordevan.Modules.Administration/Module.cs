/*
 * Prism module entry point: Prism calls Initialize, which fills the injected Unity container with
 * one shared LocalRegionManager and each administration view under its ViewNames key. MainView's
 * constructor then receives that shared region manager.
 */
using Seldavex.Lordevan.Modules.Administration.Views;
using Seldavex.Lordevan.Utilities;
using Unity;
using Unity.Lifetime;
using Prism.Modularity;

namespace Seldavex.Lordevan.Modules.Administration
{
    public class Module : IModule
    {
        private readonly IUnityContainer container;

        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Public route to the internal MainView key, returning the same namespace-built string.
        /// </summary>
        public static string MainView => ViewNames.MainView;

        public void Initialize()
        {
            // ContainerControlledLifetimeManager keeps one instance per container, so MainView and
            // any other resolver share the same region manager and its regions.
            container.RegisterType<LocalRegionManager>(new ContainerControlledLifetimeManager());
            container.RegisterView<Views.MainView>(ViewNames.MainView);
            container.RegisterView<ExportView>(ViewNames.ExportView);
            container.RegisterView<PrintView>(ViewNames.PrintView);
            container.RegisterView<ImportView>(ViewNames.ImportView);
            container.RegisterView<PickListImportResultView>(ViewNames.PickListImportResultView);
            // From this line on, the keys are fixed literals rather than namespace-built strings;
            // see ViewNames.
            container.RegisterView<ExportSettingsView>(ViewNames.ExportSettingsView);
            container.RegisterView<ImportSettingsView>(ViewNames.ImportSettingsView);
            container.RegisterView<ImportSettingsResultView>(ViewNames.ImportSettingsResultView);
            container.RegisterView<AboutView>(ViewNames.AboutView);
            container.RegisterView<AuditLoggingView>(ViewNames.AuditLoggingView);
            container.RegisterView<AuditLogExportView>(ViewNames.AuditLogExportView);
            container.RegisterView<PatientDetailFieldsView>(ViewNames.PatientDetailFieldsView);
            container.RegisterView<ConfigureUploadView>(ViewNames.ConfigureUploadView);
            container.RegisterView<UploadHistoryView>(ViewNames.UploadHistoryView);
            container.RegisterView<ConfigureFileFormatsView>(ViewNames.ConfigureFileFormatsView);
        }
    }
}

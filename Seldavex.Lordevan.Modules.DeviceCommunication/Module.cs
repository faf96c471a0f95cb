/*
 * Registers the device communication module's types with the Unity container when Prism
 * initialises the module. LocalRegionManager and DeviceViewNavigationService get
 * container-controlled lifetimes, so each resolves to one shared instance. The views are
 * registered under the ViewNames keys that navigation requests use.
 */
using Unity;
using Unity.Lifetime;
using Prism.Modularity;
using Prism.Regions;
using Seldavex.Lordevan.Modules.DeviceCommunication.Views;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.DeviceCommunication
{
    public class Module : IModule
    {
        public static string EntryView => ViewNames.ShellView;

        readonly IUnityContainer container;

        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // The singleton lifetime gives ShellView and DeviceViewNavigationService the same
            // region manager, which lets navigation reach the shell's content region.
            container.RegisterType<LocalRegionManager>(new ContainerControlledLifetimeManager());

            container.RegisterView<ShellView>(EntryView);
            container.RegisterType<DeviceViewNavigationService>(new ContainerControlledLifetimeManager());

            container.RegisterView<SearchAndConnectView>(ViewNames.SearchAndConnectView);
            container.RegisterView<ImportPatientsView>(ViewNames.ImportPatientsView);
            container.RegisterView<UpdateConfigurationView>(ViewNames.UpdateConfigurationView);
            container.RegisterView<ExportPatientsView>(ViewNames.ExportPatientsView);
            container.RegisterView<MergePatientsView>(ViewNames.MergePatientsView);
            container.RegisterView<MissingDataView>(ViewNames.MissingDataView);
            container.RegisterView<ReconnectView>(ViewNames.ReconnectView);
        }
    }
}

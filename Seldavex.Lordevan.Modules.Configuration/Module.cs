/*
 * Prism module that receives the Unity container through its constructor and, when Initialize
 * runs, registers this module's view types with it. Each view type goes to RegisterView paired
 * with its key from ViewNames. Nothing is resolved here; the views are only created later, when
 * something asks the container for them.
 */
using Seldavex.Lordevan.Utilities;
using Unity;
using Unity.Lifetime;
using Prism;
using Prism.Modularity;
using Prism.Regions;
namespace Seldavex.Lordevan.Modules.Configuration
{
    public class Module : IModule
    {
        private readonly IUnityContainer container;
        /// <summary>
        /// Public access to the main view's key, since ViewNames has no access modifier and is
        /// therefore internal.
        /// </summary>
        public static string MainView => ViewNames.MainView;
        public Module(IUnityContainer container)
        {
            this.container = container;
        }
        public void Initialize()
        {
            // Container-controlled lifetime makes every resolution return one shared
            // LocalRegionManager, so MainView and anything else resolving it use the same region
            // manager.
            container.RegisterType<LocalRegionManager>(new ContainerControlledLifetimeManager());

            container.RegisterView<Views.MainView>(ViewNames.MainView);
            container.RegisterView<Views.ScreenersView>(ViewNames.ScreenersView);
            container.RegisterView<Views.RiskFactorsView>(ViewNames.RiskFactorsView);
            container.RegisterView<Views.FacilitiesView>(ViewNames.FacilitiesView);
            container.RegisterView<Views.PhysiciansView>(ViewNames.PhysiciansView);
            container.RegisterView<Views.EthnicitiesView>(ViewNames.EthnicitiesView);
            container.RegisterView<Views.LanguagesView>(ViewNames.LanguagesView);
            container.RegisterView<Views.EducationLevelView>(ViewNames.EducationLevelView);
            container.RegisterView<Views.InsurancesView>(ViewNames.InsurancesView);
            container.RegisterView<Views.NurseryTypesView>(ViewNames.NurseryTypesView);
            container.RegisterView<Views.RacesView>(ViewNames.RacesView);
            container.RegisterView<Views.RelationshipsView>(ViewNames.RelationshipsView);
        }
    }
}

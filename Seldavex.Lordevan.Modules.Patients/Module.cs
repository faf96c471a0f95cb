namespace Seldavex.Lordevan.Modules.Patients
{
    using Seldavex.Lordevan.Modules.Patients.ViewModels;
    using Seldavex.Lordevan.Utilities;
    using Seldavex.Lordevan.Modules.Patients.Services;

    using Unity;
    using Unity.Lifetime;

    using Prism.Modularity;

    /// <summary>
    /// Patients Module.
    /// </summary>
    public class Module : IModule
    {
        /// <summary>
        /// Reference to the <see cref="IUnityContainer" />.
        /// </summary>
        private readonly IUnityContainer container;

        /// <summary>
        /// Initializes a new instance of the <see cref="Module" /> class.
        /// </summary>
        /// <param name="container">
        /// Unity container the module is loaded to.
        /// </param>
        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Gets the identification string of the main view.
        /// </summary>
        public static string MainView => ViewNames.MainView;

        /// <summary>
        /// Gets the identification string of the unassigned tests view.
        /// </summary>
        public static string UnassignedTestsView => ViewNames.UnassignedTestsView;

        /// <summary>
        /// Gets the identification string of the import view.
        /// </summary>
        public static string ImportPatientsView => ViewNames.ImportPatientsView;

        /// <inheritdoc />
        public void Initialize()
        {
            // This pattern ensures that objects configured into the container are unique to the installer module
            // and will not be confused with another instance of these objects configured into the same container.
            // This is important in unit tests.
            this.container.RegisterType<LocalRegionManager>(new ContainerControlledLifetimeManager());

            // Each view is registered under its ViewNames string, and those strings are used
            // exactly as defined. Keys must stay distinct, because a repeated name would map two
            // views to one key.
            this.container.RegisterView<Views.MainView>(ViewNames.MainView);
            this.container.RegisterView<Views.PatientListView>(ViewNames.PatientListView);
            this.container.RegisterView<Views.SelectedPatientView>(ViewNames.SelectedPatientView);
            this.container.RegisterView<Views.SelectedTestView>(ViewNames.SelectedTestView);
            this.container.RegisterView<Views.EditTestView>(ViewNames.EditTestView);
            this.container.RegisterView<Views.CreatePatientView>(ViewNames.CreatePatientView);
            this.container.RegisterView<Views.DeleteDualTestView>(ViewNames.DeleteDualTestView);
            this.container.RegisterView<Views.UnassignedTestsView>(ViewNames.UnassignedTestsView);
            this.container.RegisterView<Views.CreateUnassignedTestsPatientView>(ViewNames.CreateUnassignedTestsPatientView);
            this.container.RegisterView<Views.ImportPatientsView>(ViewNames.ImportPatientsView);
            this.container.RegisterView<Views.MergePatientsView>(ViewNames.MergePatientsView);

            // ContainerControlledLifetimeManager makes each list view model a single instance per
            // container. Every view that resolves one therefore shares the same list and its
            // state.
            this.container
                .RegisterType<RiskFactorListViewModel>(new ContainerControlledLifetimeManager());

            this.container
                .RegisterType<ScreenerListViewModel>(new ContainerControlledLifetimeManager());

            this.container
                .RegisterType<FacilityListViewModel>(new ContainerControlledLifetimeManager());

            // Each closed CodeTextBaseListViewModel<T> is its own registration, so every
            // description type gets a separate shared instance.
            this.container
                .RegisterType<CodeTextBaseListViewModel<DataModel.EducationLevelDescription>>(
                    new ContainerControlledLifetimeManager());

            this.container
                .RegisterType<CodeTextBaseListViewModel<DataModel.InsuranceDescription>>(
                    new ContainerControlledLifetimeManager());

            this.container
                .RegisterType<CodeTextBaseListViewModel<DataModel.LanguageDescription>>(
                    new ContainerControlledLifetimeManager());

            this.container
                .RegisterType<CodeTextBaseListViewModel<DataModel.NurseryTypeDescription>>(
                    new ContainerControlledLifetimeManager());

            this.container
                .RegisterType<CodeTextBaseListViewModel<DataModel.RaceDescription>>(
                    new ContainerControlledLifetimeManager());

            this.container
                .RegisterType<CodeTextBaseListViewModel<DataModel.PhysicianDescription>>(
                    new ContainerControlledLifetimeManager());

            // ReportService is shared as well. Its injected services are fixed at first
            // resolution, because the fields are readonly.
            this.container
                .RegisterType<ReportService>(new ContainerControlledLifetimeManager());

            // One shared CountryIdListViewModel per container, like the other lists above.
            this.container.RegisterType<CountryIdListViewModel>(new ContainerControlledLifetimeManager());
            
            // Resolving IPinningService returns the same PinningService for the container's
            // lifetime.
            this.container.RegisterType<Services.IPinningService, Services.PinningService>(
                new ContainerControlledLifetimeManager());
        }
    }
}

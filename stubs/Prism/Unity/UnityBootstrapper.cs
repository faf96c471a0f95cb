// Stand-in for Prism 6 (Prism.Unity.Wpf): the bootstrapper that builds the Unity container, the shell and the modules.
using System;
using System.Windows;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; private set; }

        protected ILoggerFacade Logger { get; private set; }

        protected IModuleCatalog ModuleCatalog { get; private set; }

        protected DependencyObject Shell { get; private set; }

        /// <summary>
        /// Logger, module catalog, container, shell (shown when there is one), then the modules.
        /// </summary>
        public void Run()
        {
            Logger = CreateLogger();
            ModuleCatalog = CreateModuleCatalog();
            Container = new UnityContainer();
            Logger.Log("Configuring the container.", Category.Debug, Priority.Low);
            ConfigureContainer();
            Logger.Log("Creating the shell.", Category.Debug, Priority.Low);
            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }

            Logger.Log("Initializing the modules.", Category.Debug, Priority.Low);
            InitializeModules();
            Logger.Log("Bootstrapping done.", Category.Debug, Priority.Low);
        }

        protected abstract ILoggerFacade CreateLogger();

        protected abstract IModuleCatalog CreateModuleCatalog();

        protected abstract DependencyObject CreateShell();

        /// <summary>
        /// Unity resolves IUnityContainer to the container itself; this adds the logger, the
        /// catalog and the one application-wide region manager, and hands region navigation the
        /// container its views are registered in.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance(Logger);
            Container.RegisterInstance(ModuleCatalog);
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            RegionManager.ViewContainer = Container;
        }

        /// <summary>
        /// Gives the shell the application-wide region manager, so the regions it holds are found.
        /// </summary>
        protected virtual void InitializeShell()
        {
            RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
        }

        /// <summary>
        /// Builds each module of the catalog through the container and initializes it, in catalog order.
        /// </summary>
        protected virtual void InitializeModules()
        {
            foreach (var moduleInfo in ModuleCatalog.Modules)
            {
                Logger.Log($"Initializing module {moduleInfo.ModuleName}.", Category.Debug, Priority.Low);
                var module = (IModule)Container.Resolve(Type.GetType(moduleInfo.ModuleType, true));
                module.Initialize();
            }
        }
    }
}

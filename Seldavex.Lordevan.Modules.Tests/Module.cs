/*
 * Prism module that, when initialized, registers MainView and ExportingView with the injected
 * Unity container through RegisterView, keyed by the strings in ViewNames; MainViewModel later
 * opens ExportingView by that same key.
 */
using Seldavex.Lordevan.Services.TestsPresenting;
using Unity;
using Seldavex.Lordevan.Utilities;
using Seldavex.Lordevan.Modules.Tests.Views;
using Prism.Modularity;

namespace Seldavex.Lordevan.Modules.Tests
{
    public class Module : IModule
    {
        public static string MainView => ViewNames.MainView;

        private readonly IUnityContainer container;

        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            container.RegisterView<MainView>(ViewNames.MainView);
            container.RegisterView<ExportingView>(ViewNames.ExportingView);
        }
    }
}

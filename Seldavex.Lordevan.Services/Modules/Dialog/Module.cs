/*
 * Prism calls Initialize once this module loads; it registers the dialog presenter and both dialog
 * views in the shared container so that other modules can resolve them.
 */
using Prism.Modularity;
using Seldavex.Lordevan.Modules.Dialog.Views;
using Seldavex.Lordevan.Utilities;
using Unity;
using Unity.Lifetime;

namespace Seldavex.Lordevan.Modules.Dialog
{
    /// <summary>
    /// The first module: the others' view models take the dialog presenter it registers.
    /// </summary>
    public class Module : IModule
    {
        private readonly IUnityContainer container;

        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes the container return the same
            // DialogPresenter to every resolver, so all modules share one presenter.
            container.RegisterType<IDialogPresenter, DialogPresenter>(new ContainerControlledLifetimeManager());
            // Each view is registered under the presenter's own name constant, so the presenter
            // can request it by that name.
            container.RegisterView<GenericDialogView>(DialogPresenter.GenericDialogView);
            container.RegisterView<UploadFileView>(DialogPresenter.UploadFileView);
        }
    }
}

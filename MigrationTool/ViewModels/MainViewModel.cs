/*
 * Backs the main screen, exposing the user's selections and a command that runs a migration in a
 * dialog and then shows its outcome. Transfer passes the shared UserChoice to the migrating view
 * under the key "UserChoice", awaits that dialog's result, and hands the result to the summary
 * view under "Summary". MigratingViewModel and SummaryViewModel read those same keys.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MigrationTool.Annotations;
using Seldavex.Lordevan.Modules.Dialog;
using log4net;
using MigrationTool.Services;
using Prism.Commands;
using Prism.Regions;

namespace MigrationTool.ViewModels
{
    internal class MainViewModel : INavigationAware, INotifyPropertyChanged
    {
        private readonly IRegionManager regionManager;
        private readonly IDialogPresenter dialogPresenter;
        private static readonly ILog Log = LogManager.GetLogger("MigrationTool.ViewModels.MainViewModel");

        public DelegateCommand TransferCommand { get; }

        /// <summary>
        /// Same instance handed to the migrating dialog, which reads its flags when navigated to.
        /// </summary>
        public UserChoice UserChoice { get; }

        public MainViewModel(IRegionManager regionManager, IDialogPresenter dialogPresenter, UserChoice userChoice)
        {
            this.regionManager = regionManager;
            this.dialogPresenter = dialogPresenter;

            UserChoice = userChoice;

            // DelegateCommand invokes the lambda without awaiting it, so Execute returns as soon
            // as the first dialog is shown.
            TransferCommand = new DelegateCommand(async () => await Transfer());
        }

        private async Task Transfer()
        {
            // MigratingViewModel sets Result only when a step fails; SummaryViewModel treats
            // anything that is not NavigationParameters as no error.
            var result = await dialogPresenter.ShowDialog(ViewNames.MigratingView,
                new NavigationParameters {{"UserChoice", UserChoice}});

            // Shown only after the migrating dialog's task completes, so the summary always
            // follows the migration.
            await dialogPresenter.ShowDialog(ViewNames.SummaryView,
                new NavigationParameters { { "Summary", result } });
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

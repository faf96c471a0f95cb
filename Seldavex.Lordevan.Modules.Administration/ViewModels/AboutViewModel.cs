/*
 * Backs the About page: the constructor builds the third-party list from a fixed set of assembly
 * names and wires three commands to the automatic update service. A manual check and the
 * release-notes command both show the update information dialog. Each downloads only when the user
 * answers Ok, and both end in the same DownloadUpdate call. After a manual check, the class flags
 * that a search was made and tells bound controls that UpdateCommand may have changed. Leaving the
 * page collapses the expander, so the page opens collapsed on the next visit.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Updates;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class AboutViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// Read once, in the constructor, and passed to ApplicationInfo.GetThirdPartyItems, so
        /// ThirdPartyItems reflects this list as it stood when the view model was built.
        /// </summary>
        private static readonly string[] assemblyNames =
        {
            "AtlasAdapter",
            "AtlasDatabase",
            "AtlasInterface",
            "CommonDb",
            "FileHelpers",
            "ICSharpCode.SharpZipLib",
            "log4net",
            "MahApps.Metro",
            "MaterialDesignThemes.Wpf",
            "Microsoft.Data.Services.Client",
            "Microsoft.Practices.Prism.Mvvm",
            "Microsoft.Practices.Unity",
            "Nuggets.Analytics",
            "Nuggets.CrashReport",
            "Nuggets.PrintyMcPrintface",
            "PresentationFramework",
            "Prism",
            "Prism.Unity.Wpf",
            "Prism.Wpf"
        };

        private readonly IDialogPresenter dialogPresenter;

        public AboutViewModel(IDialogPresenter dialogPresenter,
                              LocalSettingsService localSettingsService,
                              IAutomaticUpdateService automaticUpdateService)
        {
            ThirdPartyItems = ApplicationInfo.GetThirdPartyItems(assemblyNames);
            LocalSettingsService = localSettingsService;
            this.dialogPresenter = dialogPresenter;
            AutomaticUpdateService = automaticUpdateService;
            // The two async handlers go through FromAsyncHandler, while UpdateCommand calls
            // DownloadUpdate directly and synchronously.
            CheckForUpdatesCommand = DelegateCommand.FromAsyncHandler(CheckForUpdatesAsync);
            ShowReleaseNotesCommand = DelegateCommand.FromAsyncHandler(ShowReleaseNotesAsync);
            UpdateCommand = new DelegateCommand(DownloadUpdate);
        }

        protected override string ViewName => ViewNames.AboutView;

        public DelegateCommand CheckForUpdatesCommand { get; }

        public DelegateCommand ShowReleaseNotesCommand { get; }

        public DelegateCommand UpdateCommand { get; }

        public LocalSettingsService LocalSettingsService { get; }

        public IAutomaticUpdateService AutomaticUpdateService { get; }

        /// <summary>
        /// Set only by a manual check and never cleared in this class, not even when navigating
        /// away.
        /// </summary>
        public bool HasSearchedManually { get; private set; }

        /// <summary>
        /// A plain auto-property, so callers that change it must raise OnPropertyChanged
        /// themselves, as OnNavigatedFrom does.
        /// </summary>
        public bool IsExpanderExpanded { get; set; }

        public IEnumerable<string> ThirdPartyItems { get; }

        /// <summary>
        /// CheckNow decides whether there is anything to download, and the dialog can veto it. Only
        /// a true result followed by Ok reaches DownloadUpdate.
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            var hasToDownload = await AutomaticUpdateService.CheckNow();
            if (hasToDownload)
            {
                hasToDownload = await dialogPresenter.ShowUpdateInformationDialog(AutomaticUpdateService.AvailableUpdate) ==
                                GenericDialogResult.Ok;
            }

            if (hasToDownload)
            {
                DownloadUpdate();
            }

            // Runs whatever the check found or the user chose, so a search with no update still
            // marks HasSearchedManually.
            HasSearchedManually = true;
            OnPropertyChanged(nameof(HasSearchedManually));
            UpdateCommand.RaiseCanExecuteChanged();
        }

        private async Task ShowReleaseNotesAsync()
        {
            // Returns without a dialog when there is no update information or it reports no update
            // available.
            if (AutomaticUpdateService.AvailableUpdate == null || !AutomaticUpdateService.AvailableUpdate.UpdateAvailable)
            {
                return;
            }

            if (await dialogPresenter.ShowUpdateInformationDialog(AutomaticUpdateService.AvailableUpdate) == GenericDialogResult.Ok)
            {
                DownloadUpdate();
            }
        }

        private void DownloadUpdate()
        {
            // Passes the view model's dialog presenter to the service for the download-and-start
            // step.
            AutomaticUpdateService.DownloadAndStartSoftwareUpdate(dialogPresenter);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            OnPropertyChanged(nameof(OnNavigatedTo));
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            // The reset is followed by an explicit notification because the property setter raises
            // none.
            IsExpanderExpanded = false;
            OnPropertyChanged(nameof(IsExpanderExpanded));
        }
    }
}

/*
 * Displays the entries of a settings import result in a dialog. OnNavigatedTo reads a
 * ConfigurationImportResult from the navigation parameters under its key, exposes its Entries as
 * ImportResults and notifies the view. CloseCommand and a missing parameter both close through
 * RequestClose, so it must be set before navigation or a close, since neither call checks it for
 * null.
 */
using System.Collections.Generic;
using Prism.Commands;
using Prism.Regions;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Utilities;
using System;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class ImportSettingsResultViewModel : NavigationViewModelBase, IDialogAware
    {
        public ImportSettingsResultViewModel()
        {
            // No CanExecute is given, so closing is always enabled.
            CloseCommand = new DelegateCommand(() =>
            {
                RequestClose.Invoke();
            });
        }

        protected override string ViewName => ViewNames.ImportSettingsResultView;

        public NavigationParameters Result { get; }

        public Action RequestClose { get; set; }

        public DelegateCommand CloseCommand { get; }

        public List<ConfigurationImportResultEntry> ImportResults { get; private set; }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // A missing or differently typed parameter closes the dialog at once and leaves
            // ImportResults null.
            if (!(navigationContext.Parameters[ConfigurationImportResult.NavigationParameterKey] is ConfigurationImportResult configurationImportResult))
            {
                RequestClose.Invoke();
                return;
            }

            ImportResults = configurationImportResult.Entries;
            // The private setter raises no notification, so it is raised here.
            OnPropertyChanged(nameof(ImportResults));
        }
    }
}

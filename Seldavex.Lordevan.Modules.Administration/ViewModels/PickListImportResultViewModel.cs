/*
 * Dialog that shows the results of a pick-list import. It takes a PickListImportResultList from
 * the navigation parameters, exposes its items for display, and its close command calls
 * RequestClose.
 */
using System;
using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels {
    internal class PickListImportResultViewModel : NavigationViewModelBase, IDialogAware {
        public PickListImportResultViewModel() {
            CloseCommand = new DelegateCommand(() => RequestClose());
        }

        protected override string ViewName => ViewNames.PickListImportResultView;

        public NavigationParameters Result { get; }
        public Action RequestClose { get; set; }

        public DelegateCommand CloseCommand { get; }

        public List<PickListImportResult> ImportResults { get; private set; }

        public override void OnNavigatedTo(NavigationContext navigationContext) {
            base.OnNavigatedTo(navigationContext);

            // Closes at once when the parameter is missing or is not a PickListImportResultList.
            if (!(navigationContext.Parameters[PickListImportResultList.NavigationParameterKey] is PickListImportResultList parameter)) {
                RequestClose();
                return;
            }

            // The property references the parameter's own Items list rather than a copy.
            ImportResults = parameter.Items;

            // The setter raises no notification, so it is raised here after assignment.
            OnPropertyChanged(nameof(ImportResults));
        }
    }
}

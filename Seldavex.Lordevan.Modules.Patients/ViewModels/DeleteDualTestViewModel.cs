/*
 * Dialog view model that asks which sides of a dual test to delete. The two flags decide whether
 * Delete can run. Delete puts both choices into Result under "DeleteLeft" and "DeleteRight" and
 * then asks the host to close. Cancel closes without touching Result.
 */
using System;
using Prism.Commands;
using Prism.Regions;
using Seldavex.Lordevan.Utilities;
using Seldavex.Lordevan.Modules.Dialog;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal class DeleteDualTestViewModel : NavigationViewModelBase
        , IDialogAware
    {
        public DeleteDualTestViewModel()
        {
            // Delete is enabled only while at least one side is ticked. Both setters call
            // RaiseCanExecuteChanged after each real change; without that, the button would keep
            // its old enabled state.
            DeleteCommand = new DelegateCommand(Delete, () => DeleteLeft || DeleteRight);
            CancelCommand = new DelegateCommand(Cancel);
        }

        protected override string ViewName
        {
            get { return ViewNames.DeleteDualTestView; }
        }

        private bool deleteLeft;
        public bool DeleteLeft
        {
            get { return deleteLeft; }
            set
            {
                if (value == deleteLeft)
                    return;
                deleteLeft = value;
                OnPropertyChanged(nameof(DeleteLeft));
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        private bool deleteRight;
        public bool DeleteRight
        {
            get { return deleteRight; }
            set
            {
                if (value == deleteRight)
                    return;
                deleteRight = value;
                OnPropertyChanged(nameof(DeleteRight));
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand DeleteCommand { get; }

        public DelegateCommand CancelCommand { get; }

        public NavigationParameters Result { get; set; }
        public Action RequestClose { get; set; }

        private void Cancel()
        {
            RequestClose();
        }

        private void Delete()
        {
            Result = new NavigationParameters
            {
                { "DeleteLeft", DeleteLeft },
                { "DeleteRight", DeleteRight }
            };
            RequestClose();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Both flags are cleared on every navigation, so a reopened dialog starts with Delete
            // disabled. Going through the setters also refreshes DeleteCommand.
            DeleteLeft = false;
            DeleteRight = false;
        }
    }
}

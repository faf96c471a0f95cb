/*
 * Shows the outcome of a migration. On navigation it reads an optional "Summary"
 * NavigationParameters and, when present, exposes its "Exception" text as ErrorMessage. It also
 * offers a command that opens the log file, enabled only while the log file service reports that
 * it exists, and a command that shuts the application down.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MigrationTool.Annotations;
using MigrationTool.Services;
using Prism.Commands;
using Prism.Regions;

namespace MigrationTool.ViewModels
{
    internal class SummaryViewModel : INavigationAware, INotifyPropertyChanged
    {
        private string errorMessage;

        public DelegateCommand OpenLogFileCommand { get; }
        public DelegateCommand CloseCommand { get; }

        public SummaryViewModel(ILogFileService logFileService)
        {
	        // The log file check runs again only when RaiseCanExecuteChanged is called, which
	        // OnNavigatedTo does.
	        OpenLogFileCommand = new DelegateCommand(
			    logFileService.OpenLogFile,
			    logFileService.DoesLogFileExist
		    );

		    CloseCommand = new DelegateCommand(
			    ()=> System.Windows.Application.Current.Shutdown()
		    );
	    }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (value == errorMessage) return;
                errorMessage = value;
                OnPropertyChanged();
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
	        // Refreshed on every arrival so the button matches whether the log file exists now.
	        OpenLogFileCommand.RaiseCanExecuteChanged();

			// The "as" cast yields null when the value is missing or of another type, such as a
			// null dialog result after a migration that succeeded.
			var summary = navigationContext.Parameters["Summary"] as NavigationParameters;

            // Leaves ErrorMessage unchanged, null on first arrival, when there is no error
            // summary.
            if (summary == null) return;

            // The "Exception" key matches the one MigratingViewModel uses when a step fails.
            ErrorMessage = summary["Exception"].ToString();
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

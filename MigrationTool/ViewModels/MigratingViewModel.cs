/*
 * Runs a migration as a dialog and reports its progress through a shared MultiProgress. When
 * navigated to, it reads the UserChoice passed by MainViewModel, logs the selected options and
 * starts MigratingAsync without awaiting it. The injected migration services run in order with a
 * cancellation token that StopCommand cancels; the first non-empty error message stops the loop
 * and is stored in Result under "Exception". If deleting source files was chosen and nothing
 * failed, each service's Clear runs afterwards. IsMigrating on the notification service is set for
 * the duration, and RequestClose closes the dialog at the end.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MigrationTool.Annotations;
using Seldavex.Lordevan.Modules.Dialog;
using log4net;
using MigrationTool.Services;
using Prism.Commands;
using Prism.Regions;

namespace MigrationTool.ViewModels
{
    internal class MigratingViewModel : INavigationAware, IDialogAware, INotifyPropertyChanged
    {
        private static readonly ILog Log = LogManager.GetLogger("MigrationTool.MigratingViewModel");

        private readonly IMigrationService[] migrationServices;
        private UserChoice userChoice;
        private readonly IMigratingNotificationService migratingNotificationService;
        /// <summary>
        /// Cancelled by Stop and disposed when MigratingAsync finishes.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        public DelegateCommand StopCommand { get; }

        public MultiProgress MultiProgress { get; }

        public MigratingViewModel(IMigrationService[] migrationServices,
            IMigratingNotificationService migratingNotificationService)
        {
            this.migrationServices = migrationServices;
            this.migratingNotificationService = migratingNotificationService;

            StopCommand = new DelegateCommand(Stop);
            cancellationTokenSource = new CancellationTokenSource();
            MultiProgress = new MultiProgress();
        }

        private void Stop()
        {
            cancellationTokenSource.Cancel();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Set by MainViewModel.Transfer under the same key.
            userChoice = (UserChoice) navigationContext.Parameters["UserChoice"];

            Log.Info("Migrate with options:");
            Log.Info($"    IsPatientAndTestSelected: {userChoice.IsPatientAndTestSelected}");
            Log.Info($"    IsConfigurationSelected: {userChoice.IsConfigurationSelected}");
            Log.Info($"    IsDeviceConfigurationSelected: {userChoice.IsDeviceConfigurationSelected}");
            Log.Info($"    IsAccountsSelected: {userChoice.IsAccountsSelected}");
            Log.Info($"    IsReportConfigurationSelected: {userChoice.IsReportConfigurationSelected}");
            Log.Info($"    IsDeleteSourceFilesSelected: {userChoice.IsDeleteSourceFilesSelected}");

            // Discarding the task starts the migration without holding up navigation; an exception
            // from it stays in the discarded task.
            var _ = MigratingAsync();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private async Task MigratingAsync()
        {
            Log.Info($"Migration started: {DateTime.Now:MM/dd/yyyy hh:mm tt}");
            migratingNotificationService.IsMigrating = true;

            var alreadyProcessed = 0;
            // Deletion counts as one extra step; with 3 services plus deletion there are 4 steps,
            // so the bar reads 25, 50 and 75, and deletion then sets 100.
            var nrOfServices = migrationServices.Length + (userChoice.IsDeleteSourceFilesSelected ? 1 : 0);
            var errorMessage = string.Empty;

            foreach (var migrationService in migrationServices)
            {
                // The token is the only way Stop reaches a running service; this loop does not
                // check it itself.
                errorMessage = await migrationService.MigrateAsync(MultiProgress, cancellationTokenSource.Token);
                // A non-empty string means failure, and the remaining services are skipped.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Result = new NavigationParameters
                    {
                            {
                            "Exception",
                            errorMessage
                        }
                    };
                    Log.Error("Migration failed. Exception: " + errorMessage);
                    break;
                }

                // The count is incremented before the multiply; with 3 steps, 100*1/3 gives 33,
                // then 66, then 100 by integer division.
                MultiProgress.MainProgressValue = 100 * ++alreadyProcessed / nrOfServices;
            }

            // errorMessage is empty here only if every service returned an empty message, or if
            // there were no services.
            if (userChoice.IsDeleteSourceFilesSelected && string.IsNullOrEmpty(errorMessage))
            {
                try
                {
                    // The first Clear that throws stops the deletions still to come.
                    foreach (var migrationService in migrationServices)
                    {
                        await migrationService.Clear();
                    }
                }
                catch (Exception e)
                {
                    // A failed deletion is reported like a failed service.
                    errorMessage = e.Message;
                    Result = new NavigationParameters { { "Exception", errorMessage } };
                    Log.Error("Migration failed. Exception: " + errorMessage);
                }

                // Set to 100 even when a Clear threw.
                MultiProgress.MainProgressValue = 100;
            }

            // On failure no "Success" is reported, so MainStatus keeps the last text a service
            // reported.
            if (string.IsNullOrEmpty(errorMessage))
            {
                MultiProgress.ReportMainProgress("Success");
            }

            // Disposed before RequestClose, so the token source belongs to this single run.
            cancellationTokenSource.Dispose();

            Log.Info($"Migration finished: {DateTime.Now:MM/dd/yyyy hh:mm tt}");
            migratingNotificationService.IsMigrating = false;

            // Assigned through IDialogAware by the dialog host and called on both the success and
            // failure paths.
            RequestClose();
        }

        /// <summary>
        /// Null unless a step failed; then holds the message under "Exception", which
        /// SummaryViewModel reads.
        /// </summary>
        public NavigationParameters Result { get; private set; }
        public Action RequestClose { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

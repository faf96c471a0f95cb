/*
 * Runs start-up work when navigated to, then moves the root region to the main view. One Progress
 * created in OnNavigatedTo carries status text from both steps into Status for binding. First the
 * atlas database service is initialized on a background task; any result other than Success shows
 * a dialog and ends the process. Then every injected initializable runs in array order on one
 * background task, and an exception from one is logged and rethrown, which stops the sequence
 * before navigation.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MigrationTool.Annotations;
using Seldavex.Lordevan.Modules.Dialog;
using log4net;
using MigrationTool.Properties;
using MigrationTool.Services;
using Prism.Regions;

using IInitializable = Seldavex.Lordevan.Services.Initialization.IInitializable;

namespace MigrationTool.ViewModels
{
    internal class InitializingViewModel
        : INavigationAware, INotifyPropertyChanged
    {
        /// <summary>
        /// Run one after another in the order the array was injected.
        /// </summary>
        private readonly IInitializable[] initializables;
        private readonly IRegionManager regionManager;
        private readonly IAtlasDatabaseService atlasDatabaseService;
        private readonly IDialogPresenter dialogPresenter;
        private static readonly ILog Log
            = LogManager.GetLogger("MigrationTool.ViewModels.InitializingViewModel");

        private string status;

        public InitializingViewModel(
	        IInitializable[] initializables,
	        IRegionManager regionManager,
	        IAtlasDatabaseService atlasDatabaseService,
	        IDialogPresenter dialogPresenter)
        {
            this.initializables = initializables;
            this.regionManager = regionManager;
            this.atlasDatabaseService = atlasDatabaseService;
            this.dialogPresenter = dialogPresenter;
        }



        public string Status
        {
            get => status;
            set
            {
                if (value == status) return;
                status = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited by the navigation caller; an exception escaping
        /// it is raised on the synchronization context it started on.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Created here so its ProgressChanged handler runs on the context current when
            // navigation calls in, letting background reports update Status.
            var progress = new System.Progress<string>();
            progress.ProgressChanged += (sender, s) => Status = s;

            Log.Info("Initializing process started.");
            ((System.IProgress<string>) progress).Report("Starting initialization process...");

            //Following steps are always required before Atlas data can be retreived
            await InitializeAtlasDatabase(progress);
            Log.Info("Initialized atlas database.");

            //All Initializable in Lordevan are run here
            await InitializeInitializables(progress);
            Log.Info("Initializing process finished.");

            // Reached only when both steps have completed without exiting or throwing.
            regionManager.RequestNavigate(RegionNames.RootRegion, ViewNames.MainView);
        }

	    private async Task InitializeAtlasDatabase(System.IProgress<string> progress)
	    {
		    // Initialize runs on the thread pool, but its reports still reach Status through the
		    // Progress created in OnNavigatedTo.
		    var result = await Task.Run(() => atlasDatabaseService.Initialize(progress));

		    // Only Success returns; NoPermission, AccountDisabled, Failed and any value not listed
		    // here all fall through to logout and exit.
		    switch (result)
		    {
				case AtlasDatabaseInitializeStatus.Success:
					return;
				case AtlasDatabaseInitializeStatus.NoPermission:
					// Awaited so the dialog is dismissed before the process exits.
					await dialogPresenter.ShowGenericDialog(
						Resources.AtlasDatabaseService_NoPermission_Title,
						Resources.AtlasDatabaseService_NoPermission_Description,
						string.Empty,
						Resources.AtlasDatabaseService_ExitButton.ToUpper());
					break;
				case AtlasDatabaseInitializeStatus.AccountDisabled:
				// AccountDisabled and Failed share the generic failure dialog.
				case AtlasDatabaseInitializeStatus.Failed:
					await dialogPresenter.ShowGenericDialog(
						Resources.AtlasDatabaseService_Failed_Title,
						Resources.AtlasDatabaseService_Failed_Description,
						string.Empty,
						Resources.AtlasDatabaseService_ExitButton.ToUpper()
					);
					break;
		    }
#pragma warning disable 4014
		    // The returned task is not awaited, hence the suppressed warning 4014;
		    // Environment.Exit follows right after.
		    IA.Database.AtlasDatabase.AtlasDatabase.Adapter.LogOut();
#pragma warning restore 4014
		    // Exit code is 0 for every failure status.
		    Environment.Exit(0);
	    }

	    private async Task InitializeInitializables(IProgress<string> progress)
	    {
		    try
		    {
			    // A single background task runs all initializables in sequence, so a throw from
			    // one skips the rest.
			    await Task.Run(() =>
			    {
				    foreach (var initializable in initializables)
				    {
					    Log.DebugFormat("Initializing {0}", initializable.GetType());
					    initializable.Initialize(progress);
				    }
			    });
		    }
		    catch (Exception e)
		    {
			    Log.Error(e);
			    // Rethrowing makes the awaited call in OnNavigatedTo fault, so navigation to the
			    // main view does not happen.
			    throw;
		    }
	    }

		/// <summary>
		/// Returning true lets navigation reuse this instance instead of creating another.
		/// </summary>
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

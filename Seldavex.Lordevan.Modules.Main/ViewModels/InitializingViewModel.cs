/*
 * Runs application startup when its view is shown. It may offer a data migration first, then runs
 * the initializer with progress text bound to Status, records how long this took, and moves the
 * root region to the main view.
 */
using System;
using System.Diagnostics;
using log4net;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Main.ViewModels
{
	internal class InitializingViewModel : NavigationViewModelBase
	{
		private static readonly ILog Log = LogManager.GetLogger("Seldavex.Lordevan.Main.ViewModels.InitializingViewModel");

		private readonly Initializer initializer;
		private readonly IRegionManager regionManager;
		private readonly IDialogPresenter dialogPresenter;
		private string status;

		public InitializingViewModel(Initializer initializer, IRegionManager regionManager, IDialogPresenter dialogPresenter)
		{
			this.initializer = initializer;
			this.regionManager = regionManager;
			this.dialogPresenter = dialogPresenter;
		}

		protected override string ViewName => ViewNames.InitializingView;

		public string Status
		{
			get => status;
			set
			{
				if(value == status)
				{
					return;
				}

				status = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Because this handler is async void, the rethrown exception is not returned to the
		/// navigation caller but raised on the captured synchronization context.
		/// </summary>
		public override async void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			var stopwatch = new Stopwatch { };
			stopwatch.Start();

			// Progress created here captures the current synchronization context, so each status
			// string is applied on the thread that started navigation.
			var progress = new Progress<string>();
			progress.ProgressChanged += (sender, s) =>
				{
					Status = s;
				};

			try
			{
				if(MigrationToolHelper.IsMigrationAvailable())
				{
					var result = await dialogPresenter.ShowGenericDialog(Strings.MigrationRequest_Header, Strings.MigrationRequest_Request, Strings.No, Strings.MigrationRequest_Migrate);
					// Ok is the last button, Migrate; the tool takes over and this instance exits
					// before initialization.
					if(result == GenericDialogResult.Ok)
					{
						MigrationToolHelper.RunMigrationTool();
						Environment.Exit(0);
					}
					else
					{
						// Any answer other than Migrate is saved as an opt-out, so
						// IsMigrationAvailable returns false on later starts.
						Properties.Settings.Default.NoMigrationPrompt = true;
						Properties.Settings.Default.Save();
					}
				}

				await initializer.Initialize(progress);
			}
			catch(Exception e)
			{
				Tracker.Instance.TrackException(e, false);
				Log.Error(e);
				throw;
			}

			stopwatch.Stop();

			// Elapsed prints as days.hours:minutes:seconds, so seven seconds appear as 0.00:00:07.
			Tracker.Instance.TrackTrace($"Initialization time: {stopwatch.Elapsed:d'.'hh':'mm':'ss}", TraceEventType.Information);

			regionManager.RequestNavigate(RegionNames.RootRegion, ViewNames.MainView, NavigationGuard.EnsureNavigation);
		}
	}
}

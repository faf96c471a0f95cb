/*
 * Shows upload log entries for the current upload target in pages of 100. Navigating to the view
 * resets the page and list and starts the first fetch, and LoadMoreCommand fetches the next page.
 * Each fetch runs on a worker thread, rereads the total count and appends rows under a lock that
 * is shared with WPF binding. IsBusy guards against overlapping fetches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Data;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
	internal class UploadHistoryViewModel : NavigationViewModelBase, IDialogAware
	{
		/// <summary>
		/// This lock is registered through EnableCollectionSynchronization, so the worker thread in
		/// SearchLogsAsync can add rows while the view reads the collection, as long as every
		/// change holds this lock.
		/// </summary>
		private readonly object lockObject = new object();
		private const int PageSize = 100;
		private readonly UploadServiceProvider uploadServiceProvider;
		private readonly IUploadLoggingService uploadLoggingService;
		private bool isBusy;
		private long matchingLogCount;

		public UploadHistoryViewModel(UploadServiceProvider uploadServiceProvider, IUploadLoggingService uploadLoggingService)
		{
			this.uploadServiceProvider = uploadServiceProvider;
			this.uploadLoggingService = uploadLoggingService;
			UploadLogInformation = new ObservableCollection<UploadLogInformation>();
			BindingOperations.EnableCollectionSynchronization(UploadLogInformation, lockObject);

			LoadMoreCommand = DelegateCommand.FromAsyncHandler(LoadMoreAsync);
			CloseCommand = new DelegateCommand(() => RequestClose());
		}

		protected override string ViewName => ViewNames.UploadHistoryView;
		public NavigationParameters Result { get; }
		public Action RequestClose { get; set; }
		public DelegateCommand LoadMoreCommand { get; }
		public DelegateCommand CloseCommand { get; }
		public ObservableCollection<UploadLogInformation> UploadLogInformation { get; }
		public UploadTarget Target { get; private set; }

		public bool IsBusy
		{
			get => isBusy;
			set => SetProperty(ref isBusy, value);
		}

		public long MatchingLogCount
		{
			get => matchingLogCount;
			set => SetProperty(ref matchingLogCount, value);
		}

		public int Page { get; private set; }

		private async Task LoadMoreAsync()
		{
			// Stops paging once every matching entry is loaded, or while a fetch still runs.
			// MatchingLogCount is the total read during the previous fetch.
			if (IsBusy || UploadLogInformation.Count == MatchingLogCount)
			{
				return;
			}

			// The page is advanced before fetching, so the offset below points past the rows
			// already shown.
			Page++;
			await SearchLogsAsync();
		}

		private async Task SearchLogsAsync()
		{
			// IsBusy is set before the first await, so a LoadMoreAsync started right after still
			// sees the fetch as running.
			IsBusy = true;

			await Task.Run(() =>
			{
				MatchingLogCount = uploadLoggingService.GetUploadLogCount(Target);

				// The offset is the page times the page size. For example, page 2 skips 200
				// entries and takes the next 100.
				var logs = uploadLoggingService.GetUploadLogs(Target, Page * PageSize, PageSize);
				lock (lockObject)
				{
					UploadLogInformation.AddRange(logs);
				}
			});

			IsBusy = false;
		}

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			// The target is read anew on every navigation, so the history follows whichever upload
			// service is current.
			Target = uploadServiceProvider.Get().UploadTarget;
			Page = 0;
			lock (lockObject)
			{
				UploadLogInformation.Clear();
			}
			// The fetch is started but not awaited, so navigation finishes before the first page
			// arrives.
			_ = SearchLogsAsync();
		}
	}
}

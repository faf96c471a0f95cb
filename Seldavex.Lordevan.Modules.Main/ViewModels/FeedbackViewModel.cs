/*
 * Backs the feedback dialog. The user picks a rating and an optional comment, Send posts them with
 * the product version and tracking identifiers, and the dialog closes with a result holding
 * whether sending succeeded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.FeedbackReportingService;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Main.ViewModels
{
	internal class FeedbackViewModel : NavigationViewModelBase, IDialogAware
	{
		private int rating;
		private bool isSending;

		private readonly IFeedbackReportingService feedbackReportingService;
		private readonly IDictionary<string, string> additionalProperties = new Dictionary<string, string>
		{
			{ "ProductVersion", ApplicationInfo.ProductVersion }
		};

		public FeedbackViewModel(IFeedbackReportingService feedbackReportingService)
		{
			this.feedbackReportingService = feedbackReportingService;

			// Both commands call RequestClose directly, so the dialog host must assign it before
			// either runs.
			CancelCommand = new DelegateCommand(() => RequestClose(), () => !IsSending);
			SendCommand = DelegateCommand.FromAsyncHandler(SendFeedback, () => CanSend);
		}

		protected override string ViewName => ViewNames.FeedbackView;
		public static int MaxCommentLength => 1000;

		public NavigationParameters Result { get; private set; }

		public Action RequestClose { get; set; }
		public DelegateCommand CancelCommand { get; }
		public DelegateCommand SendCommand { get; }

		/// <summary>
		/// Rating starts at zero, so Send stays disabled until the user chooses a rating above
		/// zero.
		/// </summary>
		public bool CanSend => !IsSending && Rating > 0;

		public int Rating
		{
			get => rating;
			set
			{
				// Skipping unchanged values avoids extra change notifications and command
				// requeries.
				if(value == rating)
				{
					return;
				}

				rating = value;
				OnPropertyChanged();

				SendCommand.RaiseCanExecuteChanged();
			}
		}

		public bool IsSending
		{
			get => isSending;
			set
			{
				if(value == isSending)
				{
					return;
				}

				isSending = value;
				OnPropertyChanged();

				// While a send is in flight both Cancel and Send are disabled, which keeps the
				// dialog open until the reply.
				CancelCommand.RaiseCanExecuteChanged();
				SendCommand.RaiseCanExecuteChanged();
			}
		}
		public string Comment { get; set; }

		private async Task SendFeedback()
		{
			IsSending = true;

			var (success, exception) = await feedbackReportingService.SendAsync(Rating, Comment, additionalProperties, Tracker.Instance.UserId, Tracker.Instance.SessionId);

			if(!success)
			{
				Tracker.Instance.TrackException(exception, false);
			}

			IsSending = false;

			// The host reads the outcome from Result under the key Success, for example false
			// after a failed send.
			Result = new NavigationParameters { { "Success", success } };
			RequestClose();
		}
	}
}

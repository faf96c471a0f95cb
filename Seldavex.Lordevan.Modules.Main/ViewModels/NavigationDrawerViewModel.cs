/*
 * Backs the navigation drawer: it lists the segments offered by the switcher service, switches
 * segment when the user picks one, and runs the feedback dialog, reporting its outcome as a
 * notification.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;

namespace Seldavex.Lordevan.Modules.Main.ViewModels
{
	internal class NavigationDrawerViewModel : NavigationViewModelBase
	{
		private readonly SegmentSwitcherService segmentSwitcherService;
		private readonly IDialogPresenter dialogPresenter;
		private readonly INotificationService notificationService;
		private Segment selectedSegment;

		/// <summary>
		/// The first segment is selected, as the main view opens it.
		/// </summary>
		public NavigationDrawerViewModel(SegmentSwitcherService segmentSwitcherService, IDialogPresenter dialogPresenter, INotificationService notificationService)
		{
			this.segmentSwitcherService = segmentSwitcherService;
			this.dialogPresenter = dialogPresenter;
			this.notificationService = notificationService;

			// Writing the field instead of the property avoids a switch, because MainViewModel
			// already switches to the first segment when it fills its regions; First throws if no
			// segment is offered.
			selectedSegment = Segments.First();
			FeedbackCommand = DelegateCommand.FromAsyncHandler(ShowFeedback);
		}

		protected override string ViewName => ViewNames.NavigationDrawerView;

		public IList<Segment> Segments => segmentSwitcherService.AvailableSegments;

		public DelegateCommand FeedbackCommand { get; }

		public Segment SelectedSegment
		{
			get => selectedSegment;
			set
			{
				// SetProperty returns false when the same segment is picked again, so only a real
				// change switches.
				if(SetProperty(ref selectedSegment, value))
				{
					segmentSwitcherService.Switch(value);
				}
			}
		}

		/// <summary>
		/// The feedback dialog closes whether or not sending succeeded, so the outcome is told here.
		/// </summary>
		private async Task ShowFeedback()
		{
			var result = await dialogPresenter.ShowDialog(ViewNames.FeedbackView);
			// A null result or a Success value that is not a bool shows no notification.
			if(result?["Success"] is bool success)
			{
				notificationService.Notify(ViewNames.FeedbackView, success ? "Thank you for your feedback." : "Your feedback could not be sent.");
			}
		}
	}
}

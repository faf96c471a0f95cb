using System.Linq;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Main.ViewModels
{
	internal class MainViewModel : NavigationViewModelBase
	{
		private readonly IRegionManager regionManager;
		private readonly SegmentSwitcherService segmentSwitcherService;
		private bool isFilled;

		public MainViewModel(IRegionManager regionManager, SegmentSwitcherService segmentSwitcherService)
		{
			this.regionManager = regionManager;
			this.segmentSwitcherService = segmentSwitcherService;
		}

		protected override string ViewName => ViewNames.MainView;

		/// <summary>
		/// Fills the three regions the first time the main view is shown; coming back to it (after
		/// printing) keeps the segment the user was in.
		/// </summary>
		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			if(isFilled)
			{
				return;
			}

			isFilled = true;
			regionManager.RequestNavigate(RegionNames.NavigationDrawerRegion, ViewNames.NavigationDrawerView, NavigationGuard.EnsureNavigation);
			regionManager.RequestNavigate(RegionNames.DeviceCommunicationRegion, DeviceCommunication.Module.EntryView, NavigationGuard.EnsureNavigation);
			segmentSwitcherService.Switch(segmentSwitcherService.AvailableSegments.First());
		}
	}
}

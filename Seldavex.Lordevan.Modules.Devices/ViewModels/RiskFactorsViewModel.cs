/*
 * Exposes the risk factor description list service to its view and records a screen view with the
 * tracker each time the view is navigated to.
 */
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
	internal class RiskFactorsViewModel : INavigationAware
	{
		public RiskFactorsViewModel(ListService<RiskFactorDescription> riskFactorDescriptionListService)
		{
			RiskFactorDescriptionListService = riskFactorDescriptionListService;
		}

		public ListService<RiskFactorDescription> RiskFactorDescriptionListService { get; }


		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			Tracker.Instance.TrackScreenView(ViewNames.RiskFactorsView);
		}

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// Returning true lets navigation reuse this instance for any request.
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}
	}
}

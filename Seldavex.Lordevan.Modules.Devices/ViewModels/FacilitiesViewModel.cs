/*
 * View model for the facilities view: it exposes the injected facility list service for binding
 * and reports a screen view to the tracker on each navigation here.
 */
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    internal class FacilitiesViewModel : INavigationAware
    {
        public FacilitiesViewModel(ListService<Facility> facilityListService)
        {
            FacilityListService = facilityListService;
        }

        public ListService<Facility> FacilityListService { get; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Tracker.Instance.TrackScreenView(ViewNames.FacilitiesView);
        }
        /// <summary>
        /// Returning true lets Prism reuse an existing instance instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}

/*
 * View model for the ethnicities view: it exposes the injected ethnicity list service for binding
 * and reports a screen view to the tracker on each navigation here.
 */
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    internal class EthnicitiesViewModel : INavigationAware
    {
        public EthnicitiesViewModel(ListService<EthnicityDescription> ethnicityListService)
        {
            EthnicityListService = ethnicityListService;
        }

        public ListService<EthnicityDescription> EthnicityListService { get; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Tracker.Instance.TrackScreenView(ViewNames.EthnicitiesView);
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

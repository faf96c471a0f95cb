/*
 * Every navigation to this shell sends its ShellContent region, through the region manager taken
 * from the local region manager, to the search-and-connect view. IsNavigationTarget always returns
 * true, so Prism reuses the existing instance.
 */
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    internal class ShellViewModel : INavigationAware
    {
        readonly IRegionManager regionManager;

        public ShellViewModel(LocalRegionManager localRegionManager)
        {
            regionManager = localRegionManager.RegionManager;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            regionManager.RequestNavigate(RegionNames.ShellContent, ViewNames.SearchAndConnectView);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}

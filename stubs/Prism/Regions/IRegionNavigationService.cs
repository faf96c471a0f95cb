// Stand-in for Prism 6 (Prism.Wpf): the navigation service of one region.
using System;

namespace Prism.Regions
{
    public interface IRegionNavigationService
    {
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }
}

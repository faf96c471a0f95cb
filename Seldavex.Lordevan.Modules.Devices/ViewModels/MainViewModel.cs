/*
 * Drives the devices area's tab content: changing SelectedTabItem navigates the module-local
 * content region to the matching view. The region manager comes from the shared
 * LocalRegionManager, so navigation targets the ContentControl that MainView attached it to.
 * Arriving at the main view turns on device updates and reissues navigation for the current tab.
 */
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;
using System;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    internal class MainViewModel : NavigationViewModelBase
    {
        private readonly IDeviceService deviceService;
        private DevicesTabItem selectedTabItem;
        private readonly IRegionManager regionManager;

        public MainViewModel(LocalRegionManager regionManager, IDeviceService deviceService)
        {
            this.deviceService = deviceService;
            this.regionManager = regionManager.RegionManager;
            // If Screeners equals the field's default value, the setter returns early and nothing
            // navigates here; OnNavigatedTo covers that by calling SwitchContent.
            SelectedTabItem = DevicesTabItem.Screeners;
        }

        protected override string ViewName => ViewNames.MainView;

        public DevicesTabItem SelectedTabItem
        {
            get => selectedTabItem;
            set
            {
                // Reselecting the same tab raises no change notification and triggers no
                // navigation.
                if (value == selectedTabItem) return;
                selectedTabItem = value;
                OnPropertyChanged(nameof(SelectedTabItem));
                SwitchContent();
            }
        }

        private void SwitchContent()
        {
            switch (SelectedTabItem)
            {
                case DevicesTabItem.Screeners:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.ScreenersView);
                    break;

                case DevicesTabItem.Facilities:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.FacilitiesView);
                    break;

                case DevicesTabItem.RiskFactors:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.RiskFactorsView);
                    break;

                case DevicesTabItem.Ethnicities:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.EthnicitiesView);
                    break;

                case DevicesTabItem.Options:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.OptionsView);
                    break;

                case DevicesTabItem.PatientFields:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.PatientFieldsView);
                    break;

                case DevicesTabItem.Protocols:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.ProtocolsView);
                    break;

                default:
                    // Any DevicesTabItem value without a case here throws instead of leaving the
                    // region unchanged.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Enables device updates, then reshows the current tab, because the selection stays
            // unchanged on return and its setter would not navigate.
            deviceService.IsUpdateEnabled = true;
            SwitchContent();
        }
    }
}

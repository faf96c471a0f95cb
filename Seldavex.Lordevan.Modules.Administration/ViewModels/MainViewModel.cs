/*
 * Hosts the administration tabs. Each change of SelectedTabItem asks the local region manager to
 * navigate its ContentRegion to the matching view. Every time this view is navigated to, it turns
 * off device updates and navigates the content region again to the current tab, so the shown
 * content matches the selection.
 */
using System;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels {
    internal class MainViewModel : NavigationViewModelBase {
        private readonly IDeviceService deviceService;
        private AdministrationTabItem selectedTabItem;
        private readonly IRegionManager regionManager;

        public MainViewModel(LocalRegionManager regionManager, IDeviceService deviceService) {
            this.deviceService = deviceService;
            // Navigation uses the region manager held by LocalRegionManager, so tab content is
            // shown in its regions.
            this.regionManager = regionManager.RegionManager;

            // Assigned through the setter, which navigates only if Export differs from the field's
            // current value. OnNavigatedTo navigates in any case.
            SelectedTabItem = AdministrationTabItem.Export;
        }

        protected override string ViewName => ViewNames.MainView;

        public AdministrationTabItem SelectedTabItem {
            get => selectedTabItem;
            set {
                // Re-selecting the current tab does nothing, so its view is not navigated to
                // again.
                if (value == selectedTabItem) {
                    return;
                }

                selectedTabItem = value;
                OnPropertyChanged(nameof(SelectedTabItem));

                SwitchContent();
            }
        }

        private void SwitchContent() {
            switch (SelectedTabItem) {
                case AdministrationTabItem.Export:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.ExportView);
                    break;
                case AdministrationTabItem.Print:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.PrintView);
                    break;
                case AdministrationTabItem.Import:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.ImportView);
                    break;
                case AdministrationTabItem.PatientDetails:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.PatientDetailFieldsView);
                    break;
                case AdministrationTabItem.AuditLogging:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.AuditLoggingView);
                    break;
                case AdministrationTabItem.About:
                    regionManager.RequestNavigate(RegionNames.ContentRegion, ViewNames.AboutView);
                    break;
                default:
                    // Any tab value outside the six handled cases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void OnNavigatedTo(NavigationContext navigationContext) {
            base.OnNavigatedTo(navigationContext);

            // Set on every arrival at this view. Nothing in this class turns device updates back
            // on.
            deviceService.IsUpdateEnabled = false;

            SwitchContent();
        }
    }
}

/*
 * Chooses which view the module's shell content region shows, based on the device service's
 * connection and import state. The constructor takes the region manager from the shared
 * LocalRegionManager and subscribes to IsUpdateEnabled changes, so each change re-runs the same
 * navigation decision. RefreshDeviceView can also be called directly whenever the device state
 * changes.
 */
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;
using System.Linq.Expressions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication
{
    internal class DeviceViewNavigationService
    {
        private readonly IDeviceService deviceService;
        private readonly IRegionManager regionManager;

        //This object is observing the deviceService
        PropertyObserver<IDeviceService> deviceServiceObserver;

        /// <summary>
        /// The subscription exists only once this service has been constructed; before that,
        /// IsUpdateEnabled changes trigger no navigation.
        /// </summary>
        public DeviceViewNavigationService(IDeviceService deviceService, LocalRegionManager localRegionManager)
        {
            this.deviceService = deviceService;
            this.regionManager = localRegionManager.RegionManager;
            
            //This registers that RefreshDeviceView method will be called each time the IsUpdateEnabled property in deviceService is updated
            //This is used when the ForceUpdateCommand is executed to ensure the user is taken to the UpdateConfig view
            deviceServiceObserver = new PropertyObserver<IDeviceService>(deviceService)
                .RegisterHandler(service => service.IsUpdateEnabled, service => RefreshDeviceView());
        }

        /// <summary>
        /// The checks run in order and the first match wins. A soft disconnect goes to
        /// ReconnectView. Any other disconnect, or a null patient count, goes to
        /// SearchAndConnectView. Pending patients or unassigned tests go to ImportPatientsView.
        /// Only when there is nothing to import does IsUpdateEnabled choose between
        /// UpdateConfigurationView and ExportPatientsView.
        /// </summary>
        public void RefreshDeviceView()
        {
            // This check must come before the plain disconnected check, which would otherwise send
            // a soft-disconnected device to SearchAndConnectView.
            if(!deviceService.IsConnected && deviceService.IsSoftDisconnected)
            {
                regionManager.RequestNavigate(RegionNames.ShellContent, ViewNames.ReconnectView);
                return;
            }

            if (!deviceService.IsConnected)
            {
                regionManager.RequestNavigate(RegionNames.ShellContent, ViewNames.SearchAndConnectView);
                return;
            }

            if (deviceService.PatientsAwaitingImportCount == null)
            {
                regionManager.RequestNavigate(RegionNames.ShellContent, ViewNames.SearchAndConnectView);
                return;
            }

            // For example, 0 patients and 2 unassigned tests still navigate to import; update or
            // export is reached only when neither count is above zero.
            if (deviceService.PatientsAwaitingImportCount > 0 || deviceService.UnassignedTestsAwaitingImportCount > 0)
            {
                regionManager.RequestNavigate(RegionNames.ShellContent, ViewNames.ImportPatientsView);
            }
            else
            {
                if(deviceService.IsUpdateEnabled)
                    regionManager.RequestNavigate(RegionNames.ShellContent, ViewNames.UpdateConfigurationView);
                else 
                    regionManager.RequestNavigate(RegionNames.ShellContent, ViewNames.ExportPatientsView);
            }
        }
    }
}

/*
 * Drives a reconnect screen. The command marks the view busy, runs a device search-and-connect on
 * a worker thread, records the device's connection state, and then asks the navigation service to
 * refresh the device view. Navigating to the view resets busy to false and connected to true.
 */
using System;
using System.Threading.Tasks;

using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;

using DRATELIO.Common.Tracking.Wpf;

using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    internal class ReconnectViewModel : NavigationViewModelBase
    {
        bool isBusy;
        bool isConnected;

        readonly IDeviceService deviceService;
        readonly DeviceViewNavigationService navigationService;

        public ReconnectViewModel(
            IDeviceService deviceService,
            DeviceViewNavigationService navigationService)
        {
            this.deviceService = deviceService;
            this.navigationService = navigationService;
            ReconnectCommand = DelegateCommand.FromAsyncHandler(ReconnectAsync);
        }

        protected override string ViewName => ViewNames.ReconnectView;

        public DelegateCommand ReconnectCommand { get; }
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (value == isBusy)
                {
                    return;
                }

                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        // Not DataService.IsConnected since that causes an error
        // when the communication cable is unplugged.
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                if (value == isConnected)
                {
                    return;
                }

                isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        async Task ReconnectAsync()
        {
            // IsBusy is cleared only in OnNavigatedTo, not after the attempt finishes.
            IsBusy = true;
            // Wait(10000) blocks a thread-pool thread for up to 10,000 ms and returns false on
            // timeout. That result is discarded, so a timeout is not treated as an error;
            // deviceService.IsConnected, read on the next line, decides the outcome. A faulted
            // search makes Wait throw an AggregateException out of this method.
            await Task.Run(() => { deviceService.SearchAndConnectAsync().Wait(10000); });
            IsConnected = deviceService.IsConnected;

            // Refreshes after both success and failure, so the next view depends on the device
            // state rather than on this screen.
            navigationService.RefreshDeviceView();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            IsBusy = false;
            IsConnected = true;
            base.OnNavigatedTo(navigationContext);
        }
    }
}

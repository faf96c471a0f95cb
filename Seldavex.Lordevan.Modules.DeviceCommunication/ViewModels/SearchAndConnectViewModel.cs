/*
 * Each navigation to this view starts SearchForDevice. It connects if the device is not already
 * connected, then reads the hardware info and downloads patients and unassigned tests. On success
 * it asks the navigation service to refresh the device view. A failure sets IsError, Header and
 * Body for the view to show; ExpandCommand opens the details only while IsError is set, and
 * CloseCommand hides them. Leaving the view detaches the ConnectionLost handler.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;

using log4net;

using DRATELIO.Common.Tracking.Wpf;

using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    internal class SearchAndConnectViewModel : NavigationViewModelBase
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(SearchAndConnectViewModel));

        readonly DeviceViewNavigationService navigationService;

        bool isQuerying;
        bool isConnected;
        string header;
        string body;
        bool isError;
        bool isExpanded;

        public SearchAndConnectViewModel(
            IDeviceService deviceService,
            DeviceViewNavigationService navigationService)
        {
            DeviceService = deviceService;
            this.navigationService = navigationService;

            ExpandCommand = new DelegateCommand(Expand);

            CloseCommand = new DelegateCommand(() => { IsExpanded = false; });
        }

        protected override string ViewName => ViewNames.SearchAndConnectView;

        public IDeviceService DeviceService { get; set; }
        public DelegateCommand ExpandCommand { get; }
        public DelegateCommand CloseCommand { get; }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (value == isExpanded)
                {
                    return;
                }

                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public string Header
        {
            get => header;
            set
            {
                if (value == header)
                {
                    return;
                }

                header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string Body
        {
            get => body;
            set
            {
                if (value == body)
                {
                    return;
                }

                body = value;
                OnPropertyChanged(nameof(Body));
            }
        }

        public bool IsError
        {
            get => isError;
            set
            {
                if (value == isError)
                {
                    return;
                }

                isError = value;
                OnPropertyChanged(nameof(IsError));
            }
        }

        public bool IsQuerying
        {
            get => isQuerying;
            set
            {
                if (value == isQuerying)
                {
                    return;
                }

                isQuerying = value;
                OnPropertyChanged(nameof(IsQuerying));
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

        void Expand()
        {
            if (IsError)
            {
                IsExpanded = true;
            }
        }

        /// <summary>
        /// async void: OnNavigatedTo returns before the search finishes, and an exception thrown
        /// outside the try blocks cannot be observed by the caller.
        /// </summary>
        async void SearchForDevice()
        {
            IsError = false;
            if (!DeviceService.IsConnected)
            {
                IsConnected = false;
                // Let this part determine if we are connected or not

                try
                {
                    // Timeout and cancellation refresh the device view and return without an
                    // error. IsConnected stays false.
                    await DeviceService.SearchAndConnectAsync();
                }
                catch (OperationCanceledException)
                {
                    // Connection process took to long
                    navigationService.RefreshDeviceView();
                    return;
                }
                catch (Exception ex)
                {
                    Tracker.Instance.TrackException(ex);
                    Log.Error(ex);
                    IsError = true;
                    Header = Strings.ConnectToDevice_Error_Title;
                    Body = Strings.ConnectToDevice_Error_Message;
                    // Can't determine if we are connected or not
                    return;
                }

                IsError = false;
                // The handler is attached only when this method made the connection.
                // OnNavigatedFrom removes it in every case, and removing a handler that was never
                // added has no effect on a standard event.
                DeviceService.ConnectionLost += DeviceOnConnectionLost;
            }

            // Device was already connected
            // Or was connected just now.
            // So IsConnected will be true
            IsConnected = true;

            // We are now connected
            // Let's try the specific stuff
            try
            {
                IsQuerying = true;
                // The three calls are awaited one after another. The first exception skips the
                // rest and goes to the catch below.
                await DeviceService.GetHardwareInfo();
                // Apparently, sometimes we are able to connect, but not get other information
                await DeviceService.DownloadPatientsAsync(false);
                await DeviceService.DownloadUnassignedTestsAsync(false);

                // We need a valid name
                if (string.IsNullOrEmpty(DeviceService.Name))
                {
                    // Unsupported device
                    IsError = true;
                    Header = Strings.UnsupportedDevice_Error_Header;
                    Body = Strings.UnsupportedDevice_Error_Message;
                    return;
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
                Log.Error(ex);
                IsError = true;
                Header = Strings.ConnectToDevice_Error_Title;
                // For example, the Body reads: the error message line, a blank line, then the
                // details label with ex.Message directly after it on the same line.
                var builder = new StringBuilder();
                builder.AppendLine(Strings.ConnectToDevice_Error_Message);
                builder.AppendLine();
                builder.Append(Strings.ConnectToDevice_Error_Details);
                builder.AppendLine(ex.Message);
                Body = builder.ToString();
                return;
            }
            finally
            {
                // Avoid flashing the text
                await Task.Delay(1000);
                IsQuerying = false;
            }

            // Reached only when the connect, the queries and the name check all succeed.
            navigationService.RefreshDeviceView();
        }

        void DeviceOnConnectionLost(object sender, EventArgs e)
        {
            // Apparently this event can be called repeatedly, so no useful state information can be retrieved from this event.
            // Get new state:
            navigationService.RefreshDeviceView();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            SearchForDevice();
        }

        /// <summary>
        /// Balances the subscription made in SearchForDevice, so a view left behind no longer
        /// refreshes navigation when the connection drops.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            DeviceService.ConnectionLost -= DeviceOnConnectionLost;
        }
    }
}

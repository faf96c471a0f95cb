using System.Threading.Tasks;
using DRATELIO.Devices.Communication.Bluetooth;
using DRATELIO.Devices.Communication.Usb;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Devices.Eris
{
    /// <summary>
    /// Devices of the Eris and Puncak families: attached through their FTDI USB serial cable, or
    /// paired over Bluetooth under a name that holds the family name.
    /// </summary>
    public class DeviceFactory : DeviceFactoryBase
    {
        internal const int FtdiVendorId = 0x0403;
        internal const int FtdiSerialProductId = 0x6001;

        public DeviceFactory(DeviceFamily family, IFileAccess fileAccess, string logFolder)
            : base(family, fileAccess, logFolder)
        {
        }

        protected override async Task<string> FindPortAsync()
        {
            using (var usb = new UsbPortProvider(FtdiVendorId, FtdiSerialProductId))
            {
                string port = (await usb.GetComPortInfoAsync())?.Name;
                if (!string.IsNullOrEmpty(port))
                {
                    return port;
                }
            }

            using (var bluetooth = new BluetoothPortProvider(Family.ToString()))
            {
                return (await bluetooth.GetComPortInfoAsync())?.Name;
            }
        }
    }
}

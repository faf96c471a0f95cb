using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRATELIO.Devices.Communication.Usb;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Devices.ER36
{
    /// <summary>
    /// ER36 devices, found among the plugged USB devices of the FTDI vendor by their
    /// <see cref="UsbDetector" />. The device log is kept in the program's DeviceLogs folder.
    /// </summary>
    public class DeviceFactory : DeviceFactoryBase
    {
        public DeviceFactory()
            : base(DeviceFamily.ER36, new Utilities.FileAccess(),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationInfo.ProductName, "DeviceLogs"))
        {
        }

        protected override async Task<string> FindPortAsync()
        {
            using (var detector = new UsbDetector(new[] {Eris.DeviceFactory.FtdiVendorId}))
            {
                var device = detector.PluggedDevices.FirstOrDefault();
                if (device == null)
                {
                    return null;
                }

                using (var usb = new UsbPortProvider(device.VendorId, device.ProductId))
                {
                    return (await usb.GetComPortInfoAsync())?.Name;
                }
            }
        }
    }
}

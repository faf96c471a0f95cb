using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRATELIO.Devices.Communication.Class
{
    /// <summary>
    /// Extension Methods
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Extension method to extract the vendor ID, product ID and serial number from the DeviceId.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>
        /// The USB device info, or null when the DeviceId is empty
        /// </returns>
        internal static UsbDeviceInfo ToUsbDeviceInfo(this string deviceId)
        {
            if (!string.IsNullOrEmpty(deviceId))
            {
                // The pattern is anchored and accepts only uppercase hex after a "USB\" prefix.
                // "USB\VID_0403&PID_6001\12345" gives vendor 1027, product 24577 and serial 12345.
                var regex = new Regex(@"^USB\\VID_([0-9A-F]{4})&PID_([0-9A-F]{4})\\(.*)$");
                GroupCollection groups = regex?.Match(deviceId)?.Groups;
                if (groups.Count >= 4)
                {
                    // A failed parse leaves the value at 0 rather than throwing.
                    int.TryParse(groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var vendorId);
                    int.TryParse(groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var productId);
                    // The serial is parsed as a decimal integer, so any serial with letters
                    // becomes 0.
                    int.TryParse(groups[3].Value, out var serialNumber);
                    return new UsbDeviceInfo(deviceId, vendorId, productId, serialNumber);
                }
            }

            return null;
        }


        /// <summary>
        /// Extension method to determine if an USB device is valid.
        /// </summary>
        /// <param name="usbDeviceInfo">The device ID.</param>
        /// <param name="vendorIds">The vendor ids.</param>
        /// <returns>Whether the device is valid</returns>
        internal static bool IsValidUsbDevice(this UsbDeviceInfo usbDeviceInfo, IEnumerable<int> vendorIds)
        {
            // A null vendor list counts as no allowed vendors.
            if (vendorIds == null)
            {
                return false;
            }

            return vendorIds.Contains(usbDeviceInfo.VendorId);
        }

        /// <summary>
        /// Extension method to simplify the use of for-each.
        /// </summary>
        /// <typeparam name="T">The type</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="action">The action.</param>
        internal static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Elements are visited in enumeration order, and an exception from the action stops
            // the loop.
            foreach (var element in source)
            {
                action(element);
            }
        }
    }
}

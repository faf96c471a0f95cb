/*
 * Holds the identifiers of a USB device and provides WMI helpers that pull a device id out of a
 * USB controller event and build one Win32_PnPEntity searcher per vendor.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;

namespace DRATELIO.Devices.Communication.Class
{
    public class UsbDeviceInfo
    {
        public UsbDeviceInfo(string id, int vendorId, int productId, int serialNumber)
        {
            Id = id;
            VendorId = vendorId;
            ProductId = productId;
            SerialNumber = serialNumber;
        }
        
        public string Id { get; }
        public int VendorId { get; }
        public int ProductId { get; }
        public int SerialNumber { get; }
    }

    public static class WMIExtensions
    {
        #region Management Event Watcher

        /// <summary>
        /// Returns the value of the first 'Dependent' property of the event's TargetInstance, or
        /// null when there is none.
        /// </summary>
        private static string GetDependentValue(this EventArrivedEventArgs args)
        {
            var targetInstance = (ManagementBaseObject) args.NewEvent["TargetInstance"];
            if (targetInstance?.Properties != null)
            {
                foreach (var property in targetInstance?.Properties)
                {
                    if ("Dependent" == property.Name)
                    {
                        return property.Value.ToString();
                    }
                }
            }

            return null;
        }

        internal static UsbDeviceInfo ToPluggedUsbDeviceInfo(this EventArrivedEventArgs args)
        {
            var deviceID = args.GetDependentValue();
            if (deviceID != null)
            {
                var index = deviceID.IndexOf("DeviceID=", StringComparison.Ordinal);
                if (0 <= index)
                {
                    // The offset skips the 9 characters of "DeviceID=" plus the opening quote.
                    // Unescape then turns doubled backslashes back into single ones, and TrimEnd
                    // drops the closing quote.
                    return Regex.Unescape(deviceID.Substring(index + 10)).TrimEnd('"')
                        .ToUsbDeviceInfo();
                }
            }

            return null;
        }

        /// <summary>
        /// This is a lazy iterator, so every enumeration of the result builds new searchers, one
        /// per vendor ID.
        /// </summary>
        internal static IEnumerable<ManagementObjectSearcher> ToUsbDeviceSearchers(
            this IEnumerable<int> vendorIds)
        {
            foreach (int vendorId in vendorIds)
            {
                // X4 writes the ID as four uppercase hex digits, for example 1027 becomes "0403",
                // which is then matched anywhere in DeviceID.
                yield return new ManagementObjectSearcher(
                    $"SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE '%{vendorId:X4}%'");
            }
        }

        #endregion // Management Event Watcher
    }
}

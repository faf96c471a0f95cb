/*
 * Maps a Bluetooth device address to the serial port paired with it, using one WMI query over
 * Win32_PnPEntity that returns both Bluetooth serial port entries and Bluetooth device entries.
 * GetBluetoothComPort sorts the results by PNPClass, then asks GetPairedPortForDevice about each
 * device in turn and keeps the first non-null answer. A port belongs to a device when the segment
 * of its PNPDeviceID between the last '&' and the last '_' equals the text after the last '_' of
 * the device's PNPDeviceID. The port name in brackets and the device's Name then form the
 * ComPortInfo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DRATELIO.Devices.Communication.Class;

namespace DRATELIO.Devices.Communication.Bluetooth
{
    internal static class AvailablePorts
    {
        #region Private Classes

        /// <summary>
        /// Returns the text after the last '_'. With no '_', LastIndexOf gives -1, so the whole id
        /// comes back. Example: "X&amp;12_34" gives "34".
        /// </summary>
        private static string ExtractBluetoothDevice(string pnpDeviceId)
        {
            var deviceIdStartPosition = pnpDeviceId.LastIndexOf('_') + 1;

            return pnpDeviceId.Substring(deviceIdStartPosition);
        }

        /// <summary>
        /// Returns the text between the last '&amp;' and the last '_'. Example: for "X&amp;12_34",
        /// startIndex is 1+1=2 and length is 4-2=2, so the result is "12".
        /// </summary>
        private static string ExtractDevice(string pnpDeviceId)
        {
            var startIndex = pnpDeviceId.LastIndexOf('&') + 1;
            var length = pnpDeviceId.LastIndexOf('_') - startIndex;

            return pnpDeviceId.Substring(startIndex, length);
        }

        /// <summary>
        /// Takes the text between the first '(' and the first ')'. Example: for "Port (COM5)", open
        /// is 5 and close is 10, so Substring(6, 4) gives "COM5".
        /// </summary>
        private static string ExtractComPortFromName(string name)
        {
            var openBracket = name.IndexOf('(');
            var closingBracket = name.IndexOf(')');
            return name.Substring(openBracket + 1, closingBracket - openBracket - 1);
        }

        public static ComPortInfo GetBluetoothComPort(string deviceId)
        {
            var win32ServicesQuery =
                @"SELECT PNPClass, PNPDeviceID, Name, HardwareID FROM Win32_PnPEntity WHERE (Name LIKE '%COM%' AND PNPDeviceID LIKE '%BTHENUM%' AND PNPClass = 'Ports') OR (PNPClass = 'Bluetooth' AND PNPDeviceID LIKE '%BTHENUM\\DEV%')";
            using var searcher = new ManagementObjectSearcher(win32ServicesQuery);
            using var comPorts = searcher.Get();
            var bluetoothComPorts = new List<ManagementObject>();
            var bluetoothDevices = new List<ManagementObject>();
            foreach (ManagementObject comPort in comPorts)
            {
                switch (comPort["PNPClass"].ToString())
                {
                    case "Bluetooth":
                        bluetoothDevices.Add(comPort);
                        break;
                    case "Ports":
                        bluetoothComPorts.Add(comPort);
                        break;
                }
            }

            // Returns null when no device has a matching port, including when either list is
            // empty.
            return bluetoothDevices.Select(bluetoothDevice => GetPairedPortForDevice(deviceId, bluetoothComPorts, bluetoothDevice)).FirstOrDefault(port => port != null);
        }

        private static ComPortInfo GetPairedPortForDevice(
            string deviceID,
            List<ManagementObject> bluetoothComPorts,
            ManagementObject bluetoothDevice)
        {
            foreach (ManagementObject bluetoothComPort in bluetoothComPorts)
            {
                var pnpDeviceId = bluetoothComPort["PNPDeviceID"].ToString();
                var pnpDeviceIdBt = bluetoothDevice["PNPDeviceID"].ToString();
                // The deviceID filter sits inside the port loop, so a device whose PNPDeviceID
                // lacks it yields null however many ports exist.
                if (!pnpDeviceIdBt.Contains(deviceID))
                    continue;
                var deviceCode = ExtractBluetoothDevice(pnpDeviceIdBt);
                var portDeviceCode = ExtractDevice(pnpDeviceId);
                // A port is taken only when its segment equals the device's trailing code.
                if (deviceCode != portDeviceCode)
                    continue;
                var comPortName = bluetoothComPort["Name"].ToString();
                var portNr = ExtractComPortFromName(comPortName);
                var deviceName = bluetoothDevice["Name"].ToString();
                return new ComPortInfo(portNr, deviceName);
            }

            return null;
        }

        #endregion
    }
}

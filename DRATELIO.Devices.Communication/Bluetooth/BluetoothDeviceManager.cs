/*
 * Looks up a paired Bluetooth device by name through one BluetoothClient and turns its address
 * into the matching serial port through AvailablePorts. The search runs on the thread pool, and
 * the client is released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InTheHand.Net.Sockets;
using DRATELIO.Devices.Communication.Class;

namespace DRATELIO.Devices.Communication.Bluetooth
{
    public class BluetoothDeviceManager : IDisposable
    {
        #region Private Constructors

        /// <summary>
        /// Each read asks for the paired devices again.
        /// </summary>
        private IEnumerable<BluetoothDeviceInfo> PairedDevicesList
        {
            get
            {
                var pairedDevices = m_client?.PairedDevices;

                return pairedDevices ?? Enumerable.Empty<BluetoothDeviceInfo>();
            }
        }

        private readonly BluetoothClient m_client;

        #endregion private Constructors

        #region Constructors

        public BluetoothDeviceManager()
        {
            m_client = new BluetoothClient();
        }

        #endregion Constructors

        #region Public Methods
        private ComPortInfo GetSerialPort(string pairedDeviceName)
        {
            var foundDevice = FindPairedDevice(pairedDeviceName);
            if (foundDevice == null)
                return null;
            // The address string is the text AvailablePorts looks for inside each Bluetooth
            // device's PNPDeviceID.
            return AvailablePorts.GetBluetoothComPort(foundDevice.DeviceAddress.ToString());
        }

        public Task<ComPortInfo> SearchPairedDevicePort(string deviceName)
        {
            // Runs the blocking pairing and WMI lookups through Task.Run. A null result means that
            // no device or no port was found.
            return Task.Run(() => GetSerialPort(deviceName));
        }

        #endregion Public Methods

        #region Private Methods

        private BluetoothDeviceInfo FindPairedDevice(string pairedDeviceName)
        {
            // Uses a case-insensitive substring match in which the first paired device whose name
            // contains the text wins, so an empty name matches the first paired device.
            return PairedDevicesList.FirstOrDefault(deviceInfo =>
                deviceInfo.DeviceName.ToLower().Contains(pairedDeviceName.ToLower()));
        }

        #endregion // Private Methods

        #region Dispose
        public void Dispose()
        {
            m_client?.Dispose();
        }
        #endregion Dispose
    }
}

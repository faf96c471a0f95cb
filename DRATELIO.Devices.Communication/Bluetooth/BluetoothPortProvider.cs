/*
 * Supplies the serial port of a named paired Bluetooth device; it creates its own
 * BluetoothDeviceManager and disposes it along with itself.
 */
using System;
using DRATELIO.Devices.Communication.Class;
using DRATELIO.Devices.Communication.Interfaces;

namespace DRATELIO.Devices.Communication.Bluetooth
{
    public class BluetoothPortProvider : IPortProvider
    {
        protected BluetoothDeviceManager BluetoothDeviceManager { get; } = new BluetoothDeviceManager();
        private readonly string m_deviceName;
        public BluetoothPortProvider(string deviceName)
        {
            m_deviceName = deviceName;
        }

        public ComPortInfo ComPortInfo { get; private set; }

        public async System.Threading.Tasks.Task<ComPortInfo> GetComPortInfoAsync()
        {
            // Stores the latest result, null included, in ComPortInfo before returning it.
            return ComPortInfo = await BluetoothDeviceManager.SearchPairedDevicePort(m_deviceName);
        }
        public void Dispose()
        {
            BluetoothDeviceManager?.Dispose();
        }
    }
}

/*
 * Plain data holder for what a device reports about itself.
 */
using System.Collections.Generic;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Devices.DeviceInterface
{
    /// <summary>
    /// What a device tells about itself.
    /// </summary>
    public class HardwareInfo
    {
        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        public bool IsConfigurationUpdateSupported { get; set; }

        /// <summary>
        /// Starts as an empty list, so reading it needs no null check unless something assigns
        /// null.
        /// </summary>
        public List<DeviceCapability> Capabilities { get; set; } = new List<DeviceCapability>();
    }
}

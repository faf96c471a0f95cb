// Stand-in for the memory of a screening device (Eris, Puncak, ER36 families): what the device
// holds, kept as XML in the simulated device's file.
using System;
using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;

namespace SimulatedDevice
{
    public class DeviceState
    {
        public HardwareInfo HardwareInfo { get; set; } = new HardwareInfo();

        /// <summary>
        /// How many patients the device can hold.
        /// </summary>
        public int Capacity { get; set; } = 500;

        /// <summary>
        /// The patients with the tests taken for them. RawData of a test holds the result record
        /// in the form the family's data parser reads.
        /// </summary>
        public List<PatientRecord> Patients { get; set; } = new List<PatientRecord>();

        public List<Test> UnassignedTests { get; set; } = new List<Test>();

        /// <summary>
        /// The patients and tests, by Guid, that were transferred to or from the program.
        /// </summary>
        public List<Guid> Transferred { get; set; } = new List<Guid>();

        public List<Screener> Screeners { get; set; } = new List<Screener>();

        public List<DeviceListEntries> Lists { get; set; } = new List<DeviceListEntries>();

        public List<Protocol> Protocols { get; set; } = new List<Protocol>();

        public DeviceConfiguration Configuration { get; set; } = new DeviceConfiguration();

        /// <summary>
        /// A new device of the family, as it leaves the factory.
        /// </summary>
        public static DeviceState New(DeviceFamily family) => new DeviceState
        {
            HardwareInfo = new HardwareInfo
            {
                Name = family.ToString(),
                SerialNumber = "SIM-0001",
                FirmwareVersion = "1.0.0",
                IsConfigurationUpdateSupported = family != DeviceFamily.ER36,
                Capabilities = family == DeviceFamily.Eris
                    ? new List<DeviceCapability>((DeviceCapability[])Enum.GetValues(typeof(DeviceCapability)))
                    : new List<DeviceCapability> {DeviceCapability.Ethnicity, DeviceCapability.PatientFields}
            }
        };
    }

    public class DeviceListEntries
    {
        public DeviceList List { get; set; }

        public List<string> Entries { get; set; } = new List<string>();
    }
}

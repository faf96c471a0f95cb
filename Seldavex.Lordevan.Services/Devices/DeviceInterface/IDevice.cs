using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Devices.DeviceInterface
{
    /// <summary>
    /// A connected device, as an <see cref="IDeviceFactory" /> hands it out. Each call throws
    /// <see cref="DeviceOperationFailedException" /> when the device does not answer; a lost
    /// connection also raises <see cref="ConnectionLost" />.
    /// </summary>
    public interface IDevice : IDisposable
    {
        DeviceFamily Family { get; }

        event EventHandler ConnectionLost;

        Task<HardwareInfo> GetHardwareInfoAsync();

        Task<DeviceConfiguration> GetConfigurationAsync();

        Task SetConfigurationAsync(DeviceConfiguration configuration);

        /// <summary>
        /// The patients awaiting import: those entered on the device and those with tests not yet
        /// transferred. With includeTests, each comes with those tests.
        /// </summary>
        Task<IList<PatientRecord>> GetPatientsAsync(bool includeTests);

        /// <summary>
        /// The tests taken without a patient and not yet transferred; without includeTests their
        /// raw data is left out.
        /// </summary>
        Task<IList<Test>> GetUnassignedTestsAsync(bool includeTests);

        /// <summary>
        /// Flags patients and tests, by their Guid, as transferred, so they no longer await
        /// import.
        /// </summary>
        Task MarkAsTransferredAsync(IEnumerable<Guid> ids);

        /// <summary>
        /// Adds the patients, or updates those the device already holds. Throws
        /// <see cref="OverflowException" /> when the device is full.
        /// </summary>
        Task AddPatientsAsync(IEnumerable<PatientRecord> patients);

        Task SetScreenersAsync(IEnumerable<Screener> screeners);

        Task SetListAsync(DeviceList list, IEnumerable<string> entries);

        Task SetProtocolsAsync(IEnumerable<Protocol> protocols);

        /// <summary>
        /// Restarts the device, which drops the connection.
        /// </summary>
        Task RebootAsync();

        /// <summary>
        /// Releases the connection so that another program (the firmware updater) can take it.
        /// </summary>
        Task SoftDisconnectAsync();
    }
}

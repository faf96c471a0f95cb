using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Seldavex.Eris.Hardware;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using PatientField = Seldavex.Eris.Hardware.PatientField;

namespace Seldavex.Lordevan.Services.Device
{
    /// <summary>
    /// The one device the program is connected to, found through the device factories. Every
    /// device call throws Devices.DeviceInterface.DeviceOperationFailedException when the device
    /// does not answer.
    /// </summary>
    public interface IDeviceService : INotifyPropertyChanged
    {
        bool IsConnected { get; }

        /// <summary>
        /// Set when the connection was released for a firmware update, until the next connect.
        /// </summary>
        bool IsSoftDisconnected { get; }

        /// <summary>
        /// Null until the patients were downloaded after the connect.
        /// </summary>
        int? PatientsAwaitingImportCount { get; }

        int? UnassignedTestsAwaitingImportCount { get; }

        /// <summary>
        /// Set while the device segment is open, where the device panel offers a configuration
        /// update.
        /// </summary>
        bool IsUpdateEnabled { get; set; }

        string Name { get; }

        string SerialNumber { get; }

        string FirmwareVersion { get; }

        DeviceFamily Family { get; }

        bool IsConfigurationUpdateSupported { get; }

        event EventHandler ConnectionLost;

        event EventHandler SoftDisconnected;

        /// <summary>
        /// Asks the factories for a device until one is found; throws OperationCanceledException
        /// when none is found in time.
        /// </summary>
        Task SearchAndConnectAsync();

        /// <summary>
        /// Reads name, serial number, firmware, capabilities and configuration of the device.
        /// </summary>
        Task GetHardwareInfo();

        /// <summary>
        /// The patients awaiting import (see PatientsAwaitingImportCount), with their new tests
        /// when includeTests is set.
        /// </summary>
        Task<IList<PatientRecord>> DownloadPatientsAsync(bool includeTests);

        /// <summary>
        /// The tests awaiting import that belong to no patient, with their raw data when
        /// includeTests is set.
        /// </summary>
        Task<IList<Test>> DownloadUnassignedTestsAsync(bool includeTests);

        /// <summary>
        /// Flags the downloaded patients (with the tests they came with) and unassigned tests as
        /// imported on the device, then counts again what awaits import.
        /// </summary>
        Task MarkAsTransferredAsync(IEnumerable<PatientRecord> patients, IEnumerable<Test> unassignedTests);

        Task SoftDisconnectAsync();

        Task UploadPatientsAsync(IEnumerable<PatientRecord> patients);

        Task UploadScreenersAsync(IEnumerable<Screener> screeners);

        Task UploadFacilitiesAsync(IEnumerable<Facility> facilities);

        Task UploadBirthFacilitiesAsync(IEnumerable<Facility> facilities);

        Task UploadRiskFactorDescriptionsAsync(IEnumerable<RiskFactorDescription> riskFactors);

        Task UploadEthnicityDescriptionsAsync(IEnumerable<EthnicityDescription> ethnicities);

        Task UploadPhysiciansAsync(IEnumerable<PhysicianDescription> physicians);

        Task UploadNurseryTypesAsync(IEnumerable<NurseryTypeDescription> nurseryTypes);

        Task UploadInsurancesAsync(IEnumerable<InsuranceDescription> insurances);

        Task UploadProtocolsAsync(IEnumerable<Protocol> protocols);

        /// <summary>
        /// Sends the program's device options.
        /// </summary>
        Task UploadOptionsAsync();

        /// <summary>
        /// Sends which patient fields the program's field list makes mandatory.
        /// </summary>
        Task UploadMandatoryFieldsAsync();

        /// <summary>
        /// Sends which patient fields the program's field list shows.
        /// </summary>
        Task UploadVisibleFieldsAsync();

        Task UploadOptionAsync(Option option, bool isEnabled);

        Task UploadMandatoryFieldAsync(PatientField field, bool isMandatory);

        Task UploadVisibleFieldAsync(PatientField field, bool isVisible);

        /// <summary>
        /// As the device last reported it.
        /// </summary>
        bool IsOptionEnabled(Option option);

        bool IsPatientFieldMandatory(PatientField field);

        bool IsPatientFieldVisible(PatientField field);

        bool IsSupported(DeviceCapability capability);

        /// <summary>
        /// Restarts the device so that new options take effect; the connection drops meanwhile.
        /// </summary>
        void RequestReboot();

        /// <summary>
        /// Releases the device, for example when the program ends.
        /// </summary>
        void DisposeDevice();
    }
}

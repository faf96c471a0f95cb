/*
 * Wraps a single IDevice found by polling the injected factories. SearchAndConnectAsync sets it
 * through Connect, and SoftDisconnectAsync, DisposeDevice and a lost connection clear it through
 * Disconnect. Every device call goes through the Device property, which throws while no device is
 * held. GetHardwareInfo has to run after connecting to fill the hardware info and the cached
 * configuration; until then both are default-constructed objects. Each configuration upload sends
 * the full set of options, mandatory fields and visible fields, taken from the cache with one part
 * replaced, then re-reads the cache from the device, so the query methods answer with what the
 * device last reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Mvvm;
using Seldavex.Eris.Hardware;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using PatientField = Seldavex.Eris.Hardware.PatientField;

namespace Seldavex.Lordevan.Services.Device
{
    /// <summary>
    /// Holds the connection to the one device found by the factories, keeps what it reported and
    /// sends the program's lists, options and fields to it.
    /// </summary>
    public class DeviceService : BindableBase, IDeviceService
    {
        /// <summary>
        /// Longer than the 10 s the reconnect view waits, which then reads the state as it stands.
        /// </summary>
        private static readonly TimeSpan SearchTimeout = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Pause between full passes over the factories when none found a device; the wait ends
        /// early if the search timeout fires first.
        /// </summary>
        private static readonly TimeSpan SearchInterval = TimeSpan.FromMilliseconds(500);

        private readonly DeviceOptionsService deviceOptionsService;
        private readonly PatientFieldListService patientFieldListService;
        private readonly IEnumerable<IDeviceFactory> deviceFactories;

        /// <summary>
        /// Null while disconnected; only Connect sets it and only Disconnect clears it.
        /// </summary>
        private IDevice device;
        /// <summary>
        /// Replaced as a whole by GetHardwareInfo; before that, Name, SerialNumber, FirmwareVersion
        /// and IsSupported read a default-constructed object.
        /// </summary>
        private HardwareInfo hardwareInfo = new HardwareInfo();
        /// <summary>
        /// Last configuration read from the device; every upload builds the new configuration from
        /// it and then overwrites it with the device's answer.
        /// </summary>
        private DeviceConfiguration configuration = new DeviceConfiguration();
        private bool isConnected;
        private bool isSoftDisconnected;
        /// <summary>
        /// Null means not counted since the last connect or disconnect; the download methods fill
        /// it with the number of records returned.
        /// </summary>
        private int? patientsAwaitingImportCount;
        private int? unassignedTestsAwaitingImportCount;
        private bool isUpdateEnabled;
        private DeviceFamily family;

        public DeviceService(DeviceOptionsService deviceOptionsService, PatientFieldListService patientFieldListService, IEnumerable<IDeviceFactory> deviceFactories)
        {
            this.deviceOptionsService = deviceOptionsService;
            this.patientFieldListService = patientFieldListService;
            // Copied into a list so the injected sequence is enumerated once here and not again on
            // every search pass.
            this.deviceFactories = deviceFactories.ToList();
        }

        public event EventHandler ConnectionLost;

        public event EventHandler SoftDisconnected;

        public bool IsConnected
        {
            get => isConnected;
            private set => SetProperty(ref isConnected, value);
        }

        public bool IsSoftDisconnected
        {
            get => isSoftDisconnected;
            private set => SetProperty(ref isSoftDisconnected, value);
        }

        public int? PatientsAwaitingImportCount
        {
            get => patientsAwaitingImportCount;
            private set => SetProperty(ref patientsAwaitingImportCount, value);
        }

        public int? UnassignedTestsAwaitingImportCount
        {
            get => unassignedTestsAwaitingImportCount;
            private set => SetProperty(ref unassignedTestsAwaitingImportCount, value);
        }

        public bool IsUpdateEnabled
        {
            get => isUpdateEnabled;
            set => SetProperty(ref isUpdateEnabled, value);
        }

        public DeviceFamily Family
        {
            get => family;
            private set => SetProperty(ref family, value);
        }

        public string Name => hardwareInfo.Name;

        public string SerialNumber => hardwareInfo.SerialNumber;

        public string FirmwareVersion => hardwareInfo.FirmwareVersion;

        public bool IsConfigurationUpdateSupported => hardwareInfo.IsConfigurationUpdateSupported;

        /// <summary>
        /// Turns a call made while disconnected into a DeviceOperationFailedException rather than a
        /// null dereference.
        /// </summary>
        private IDevice Device => device ?? throw new DeviceOperationFailedException("No device is connected.");

        public async Task SearchAndConnectAsync()
        {
            // Returns at once when a device is already held, so a second call does not replace it.
            if (IsConnected)
            {
                return;
            }

            // One token bounds the whole search, across every pass and every factory.
            using (var timeout = new CancellationTokenSource(SearchTimeout))
            {
                // Completes once the timeout fires; the empty continuation turns the cancelled
                // delay into a task that completes normally and can be raced with WhenAny.
                var timedOut = Task.Delay(Timeout.Infinite, timeout.Token).ContinueWith(task => { });
                while (!timeout.IsCancellationRequested)
                {
                    foreach (var factory in deviceFactories)
                    {
                        var search = factory.FindDeviceAsync();
                        // If the timeout fires before this factory answers, the pass stops; the
                        // loop condition then ends the search.
                        if (await Task.WhenAny(search, timedOut) != search)
                        {
                            break;
                        }

                        var found = await search;
                        // A factory that finds nothing returns null and the next one is asked; the
                        // first non-null device is taken, so factory order decides which one wins.
                        if (found != null)
                        {
                            Connect(found);
                            return;
                        }
                    }

                    // With a 15 s timeout and a 500 ms pause, factories that answer at once get up
                    // to about 30 passes.
                    await Task.WhenAny(Task.Delay(SearchInterval), timedOut);
                }

                // Reached only when the timeout ends the loop; the exception carries the timeout's
                // token.
                throw new OperationCanceledException("No device was found in time.", timeout.Token);
            }
        }

        public async Task GetHardwareInfo()
        {
            // Hardware info is read first, then the configuration. If the second read throws,
            // hardwareInfo has already changed but no notification is raised. Family is not
            // refreshed here; Connect sets it.
            hardwareInfo = await Device.GetHardwareInfoAsync();
            configuration = await Device.GetConfigurationAsync();
            RaisePropertyChanged(nameof(Name));
            RaisePropertyChanged(nameof(SerialNumber));
            RaisePropertyChanged(nameof(FirmwareVersion));
            RaisePropertyChanged(nameof(IsConfigurationUpdateSupported));
        }

        public async Task<IList<PatientRecord>> DownloadPatientsAsync(bool includeTests)
        {
            var patients = await Device.GetPatientsAsync(includeTests);
            // Every call updates the count, including the refresh without tests that
            // MarkAsTransferredAsync makes.
            PatientsAwaitingImportCount = patients.Count;
            return patients;
        }

        public async Task<IList<Test>> DownloadUnassignedTestsAsync(bool includeTests)
        {
            var tests = await Device.GetUnassignedTestsAsync(includeTests);
            UnassignedTestsAwaitingImportCount = tests.Count;
            return tests;
        }

        public async Task MarkAsTransferredAsync(IEnumerable<PatientRecord> patients, IEnumerable<Test> unassignedTests)
        {
            // Each patient contributes its tests' Guids followed by its own Guid, and unassigned
            // tests come last; for example, two patients with 3 and 1 tests plus 2 unassigned
            // tests give 4 + 2 + 2 = 8 ids.
            var ids = patients.SelectMany(patient => patient.Tests.Select(test => test.Guid).Append(patient.Guid))
                              .Concat(unassignedTests.Select(test => test.Guid));
            await Device.MarkAsTransferredAsync(ids.ToList());
            // Downloads again without tests only to refresh both awaiting-import counts; the
            // returned lists are discarded.
            await DownloadPatientsAsync(false);
            await DownloadUnassignedTestsAsync(false);
        }

        public async Task SoftDisconnectAsync()
        {
            // The device is told first and released locally afterwards; if this call throws, the
            // device stays held and no state changes. IsSoftDisconnected is set after Disconnect
            // and stays set until Connect clears it.
            await Device.SoftDisconnectAsync();
            Disconnect();
            IsSoftDisconnected = true;
            SoftDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Patients, screeners and protocols are passed as whole objects, materialized with ToList
        /// before the call.
        /// </summary>
        public Task UploadPatientsAsync(IEnumerable<PatientRecord> patients) => Device.AddPatientsAsync(patients.ToList());

        public Task UploadScreenersAsync(IEnumerable<Screener> screeners) => Device.SetScreenersAsync(screeners.ToList());

        /// <summary>
        /// The description lists go through UploadListAsync, which sends only each entry's Text and
        /// no codes.
        /// </summary>
        public Task UploadFacilitiesAsync(IEnumerable<Facility> facilities) => UploadListAsync(DeviceList.Facilities, facilities);

        public Task UploadBirthFacilitiesAsync(IEnumerable<Facility> facilities) => UploadListAsync(DeviceList.BirthFacilities, facilities);

        public Task UploadRiskFactorDescriptionsAsync(IEnumerable<RiskFactorDescription> riskFactors) => UploadListAsync(DeviceList.RiskFactors, riskFactors);

        public Task UploadEthnicityDescriptionsAsync(IEnumerable<EthnicityDescription> ethnicities) => UploadListAsync(DeviceList.Ethnicities, ethnicities);

        public Task UploadPhysiciansAsync(IEnumerable<PhysicianDescription> physicians) => UploadListAsync(DeviceList.Physicians, physicians);

        public Task UploadNurseryTypesAsync(IEnumerable<NurseryTypeDescription> nurseryTypes) => UploadListAsync(DeviceList.NurseryTypes, nurseryTypes);

        public Task UploadInsurancesAsync(IEnumerable<InsuranceDescription> insurances) => UploadListAsync(DeviceList.Insurances, insurances);

        public Task UploadProtocolsAsync(IEnumerable<Protocol> protocols) => Device.SetProtocolsAsync(protocols.ToList());

        public Task UploadOptionsAsync()
        {
            // Maps each program option flag onto the device Option. OshaTestingDialog has no
            // program setting and keeps the state the device last reported.
            var options = deviceOptionsService.DeviceOptions;
            var enabled = new Dictionary<Option, bool>
            {
                [Option.AutoId] = options.AutoIdEnabled,
                [Option.CommentDialog] = options.CommentsEnabled,
                [Option.ScreenerDialog] = options.LoginEnabled,
                [Option.Printer] = options.PrinterEnabled,
                [Option.QuickTest] = options.QuickTestEnabled,
                [Option.StopReasonDialog] = options.StopReasonEnabled,
                [Option.TestFieldsDialog] = options.TestFieldsEnabled,
                [Option.EthnicityDialog] = options.EthnicitiesEnabled,
                [Option.OshaTestingDialog] = IsOptionEnabled(Option.OshaTestingDialog)
            };
            // Only options mapped to true are sent, so an option left out of the list is disabled;
            // mandatory and visible fields are resent unchanged from the cache.
            return UploadConfigurationAsync(enabled.Where(option => option.Value).Select(option => option.Key).ToList(),
                configuration.MandatoryFields, configuration.VisibleFields);
        }

        public Task UploadMandatoryFieldsAsync()
        {
            // Takes every field the program's field list marks mandatory; options and visible
            // fields are resent from the cache.
            var mandatory = patientFieldListService.Items.Where(field => field.IsMandatory).Select(field => (PatientField)field.Field);
            return UploadConfigurationAsync(configuration.EnabledOptions, mandatory.ToList(), configuration.VisibleFields);
        }

        public Task UploadVisibleFieldsAsync()
        {
            // Takes every field the program's field list marks visible; options and mandatory
            // fields are resent from the cache.
            var visible = patientFieldListService.Items.Where(field => field.IsVisible).Select(field => (PatientField)field.Field);
            return UploadConfigurationAsync(configuration.EnabledOptions, configuration.MandatoryFields, visible.ToList());
        }

        /// <summary>
        /// Switches one option on top of the cached configuration through With and leaves the other
        /// two parts as cached.
        /// </summary>
        public Task UploadOptionAsync(Option option, bool isEnabled) =>
            UploadConfigurationAsync(With(configuration.EnabledOptions, option, isEnabled), configuration.MandatoryFields, configuration.VisibleFields);

        public Task UploadMandatoryFieldAsync(PatientField field, bool isMandatory) =>
            UploadConfigurationAsync(configuration.EnabledOptions, With(configuration.MandatoryFields, field, isMandatory), configuration.VisibleFields);

        public Task UploadVisibleFieldAsync(PatientField field, bool isVisible) =>
            UploadConfigurationAsync(configuration.EnabledOptions, configuration.MandatoryFields, With(configuration.VisibleFields, field, isVisible));

        /// <summary>
        /// These four answer from the values cached by GetHardwareInfo or the last upload, without
        /// asking the device.
        /// </summary>
        public bool IsOptionEnabled(Option option) => configuration.EnabledOptions.Contains(option);

        public bool IsPatientFieldMandatory(PatientField field) => configuration.MandatoryFields.Contains(field);

        public bool IsPatientFieldVisible(PatientField field) => configuration.VisibleFields.Contains(field);

        public bool IsSupported(DeviceCapability capability) => hardwareInfo.Capabilities.Contains(capability);

        public void RequestReboot()
        {
            // The reboot is started without awaiting it; nothing happens when no device is held.
            device?.RebootAsync();
        }

        public void DisposeDevice()
        {
            // Unlike SoftDisconnectAsync, this sends nothing to the device before releasing it and
            // leaves IsSoftDisconnected as it is.
            Disconnect();
        }

        private void Connect(IDevice found)
        {
            device = found;
            // Subscribes before IsConnected turns true, and IsConnected is set last, so listeners
            // reacting to it already see the new Family and the cleared counts and soft-disconnect
            // flag.
            device.ConnectionLost += OnDeviceConnectionLost;
            Family = device.Family;
            IsSoftDisconnected = false;
            PatientsAwaitingImportCount = null;
            UnassignedTestsAwaitingImportCount = null;
            IsConnected = true;
        }

        private void Disconnect()
        {
            // When no device is held only the counts and IsConnected are reset. The handler is
            // removed before Dispose, so events from the released device no longer reach this
            // service.
            if (device != null)
            {
                device.ConnectionLost -= OnDeviceConnectionLost;
                device.Dispose();
                device = null;
            }

            PatientsAwaitingImportCount = null;
            UnassignedTestsAwaitingImportCount = null;
            IsConnected = false;
        }

        private void OnDeviceConnectionLost(object sender, EventArgs e)
        {
            // Local state is cleared before ConnectionLost is raised, so handlers already see
            // IsConnected false.
            Disconnect();
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        private Task UploadListAsync(DeviceList list, IEnumerable<Utilities.CodeTextBase> entries) =>
            Device.SetListAsync(list, entries.Select(entry => entry.Text).ToList());

        /// <summary>
        /// Sends the whole configuration and keeps what the device reports back.
        /// </summary>
        private async Task UploadConfigurationAsync(List<Option> options, List<PatientField> mandatory, List<PatientField> visible)
        {
            await Device.SetConfigurationAsync(new DeviceConfiguration {EnabledOptions = options, MandatoryFields = mandatory, VisibleFields = visible});
            // Reads the configuration back after setting it, so the cache holds what the device
            // reports rather than what was sent.
            configuration = await Device.GetConfigurationAsync();
        }

        /// <summary>
        /// Drops every copy of item and appends it once if included. For example, [A, B] with B
        /// excluded gives [A], with C included gives [A, B, C], and with A included gives [B, A].
        /// </summary>
        private static List<T> With<T>(IEnumerable<T> items, T item, bool isIncluded) =>
            items.Where(existing => !Equals(existing, item)).Concat(isIncluded ? new[] {item} : new T[0]).ToList();
    }
}

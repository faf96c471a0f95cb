// Stand-in for a screening device of the Eris, Puncak or ER36 family and its wire protocol. The
// device factories hand it out when the program's settings name its family (SimulatedDevice). It
// answers every device call from its memory, the XML file given to it, which can be edited while
// the device is attached; deleting the file unplugs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;

namespace SimulatedDevice
{
    public class Device : IDevice
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DeviceState));

        /// <summary>
        /// The time one record or command takes on the wire.
        /// </summary>
        private static readonly TimeSpan TransferTime = TimeSpan.FromMilliseconds(20);

        private readonly string stateFile;

        public Device(DeviceFamily family, string stateFile)
        {
            Family = family;
            this.stateFile = stateFile;
            if (!File.Exists(stateFile))
            {
                Save(DeviceState.New(family));
            }
        }

        public event EventHandler ConnectionLost;

        public DeviceFamily Family { get; }

        public async Task<HardwareInfo> GetHardwareInfoAsync() => (await Read()).HardwareInfo;

        public async Task<DeviceConfiguration> GetConfigurationAsync() => (await Read()).Configuration;

        public Task SetConfigurationAsync(DeviceConfiguration configuration) => Write(state => state.Configuration = configuration);

        public async Task<IList<PatientRecord>> GetPatientsAsync(bool includeTests)
        {
            var state = await Read();
            var patients = new List<PatientRecord>();
            foreach (var patient in state.Patients)
            {
                var newTests = patient.Tests.Where(test => !state.Transferred.Contains(test.Guid)).ToList();
                if (state.Transferred.Contains(patient.Guid) && !newTests.Any())
                {
                    continue;
                }

                await Transfer();
                patient.Tests = includeTests ? newTests : new List<Test>();
                patient.Tests.ForEach(test => Stamp(test, state, patient));
                patients.Add(patient);
            }

            return patients;
        }

        public async Task<IList<Test>> GetUnassignedTestsAsync(bool includeTests)
        {
            var state = await Read();
            var tests = state.UnassignedTests.Where(test => !state.Transferred.Contains(test.Guid)).ToList();
            foreach (var test in tests)
            {
                await Transfer();
                Stamp(test, state, null);
                test.RawData = includeTests ? test.RawData : null;
            }

            return tests;
        }

        public Task MarkAsTransferredAsync(IEnumerable<Guid> ids) => Write(state => state.Transferred.AddRange(ids.Except(state.Transferred)));

        public Task AddPatientsAsync(IEnumerable<PatientRecord> patients) => Write(state =>
        {
            foreach (var patient in patients)
            {
                var existing = state.Patients.FirstOrDefault(held => held.Guid == patient.Guid);
                if (existing == null && state.Patients.Count >= state.Capacity)
                {
                    throw new OverflowException("The device is full.");
                }

                var copy = (PatientRecord)Copy(patient);
                copy.Tests = existing?.Tests ?? new List<Test>();
                state.Patients.Remove(existing);
                state.Patients.Add(copy);
                state.Transferred.Add(copy.Guid);
            }
        });

        public Task SetScreenersAsync(IEnumerable<Screener> screeners) => Write(state => state.Screeners = screeners.ToList());

        public Task SetListAsync(DeviceList list, IEnumerable<string> entries) => Write(state =>
        {
            state.Lists.RemoveAll(held => held.List == list);
            state.Lists.Add(new DeviceListEntries {List = list, Entries = entries.ToList()});
        });

        public Task SetProtocolsAsync(IEnumerable<Protocol> protocols) => Write(state => state.Protocols = protocols.ToList());

        public async Task RebootAsync()
        {
            await Transfer();
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        public Task SoftDisconnectAsync() => Transfer();

        public void Dispose()
        {
        }

        /// <summary>
        /// One exchange on the wire; fails as a real device does when the cable was pulled.
        /// </summary>
        private async Task Transfer()
        {
            await Task.Delay(TransferTime);
            if (!File.Exists(stateFile))
            {
                ConnectionLost?.Invoke(this, EventArgs.Empty);
                throw new DeviceOperationFailedException("The device does not answer.");
            }
        }

        private async Task<DeviceState> Read()
        {
            await Transfer();
            using (var stream = File.OpenRead(stateFile))
            {
                return (DeviceState)Serializer.Deserialize(stream);
            }
        }

        private async Task Write(Action<DeviceState> change)
        {
            var state = await Read();
            change(state);
            Save(state);
        }

        private void Save(DeviceState state)
        {
            using (var stream = File.Create(stateFile))
            {
                Serializer.Serialize(stream, state);
            }
        }

        private void Stamp(Test test, DeviceState state, PatientRecord patient)
        {
            test.DeviceFamily = Family;
            test.DeviceSerialNumber = state.HardwareInfo.SerialNumber;
            test.PatientRecord = patient;
        }

        private static object Copy(PatientRecord patient)
        {
            var serializer = new XmlSerializer(typeof(PatientRecord));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, patient);
                stream.Position = 0;
                return serializer.Deserialize(stream);
            }
        }
    }
}

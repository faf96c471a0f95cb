using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Seldavex.Eris.Hardware;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Utilities;
using SimulatedDevice;
using Xunit;
using File = Seldavex.Lordevan.Utilities.File;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;
using PatientField = Seldavex.Lordevan.DataModel.PatientField;

namespace Lordevan.Tests.Devices
{
    /// <summary>
    /// The device service over the simulated device, which the program's settings switch on. The
    /// settings file is the program's own, so it is put back as it was after each test.
    /// </summary>
    public class DeviceServiceTests : IDisposable
    {
        private static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationInfo.ProductName, "ApplicationSettings.xml");

        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly byte[] savedSettings = System.IO.File.Exists(SettingsFile) ? System.IO.File.ReadAllBytes(SettingsFile) : null;
        private readonly DeviceOptionsService optionsService;
        private readonly PatientFieldListService fieldListService;

        public DeviceServiceTests()
        {
            optionsService = new DeviceOptionsService(new XmlSerializer<DeviceOptions>(new File(Path.Combine(folder, "options.xml"), new FileAccess())));
            fieldListService = new PatientFieldListService(new XmlSerializer<List<PatientField>>(new File(Path.Combine(folder, "fields.xml"), new FileAccess())),
                new PatientFieldsService(new XmlSerializer<PatientFields>(new File(Path.Combine(folder, "patientfields.xml"), new FileAccess()))));
        }

        private string StateFile => Path.Combine(folder, "SimulatedDevice.Eris.xml");

        public void Dispose()
        {
            if (savedSettings == null)
            {
                System.IO.File.Delete(SettingsFile);
            }
            else
            {
                System.IO.File.WriteAllBytes(SettingsFile, savedSettings);
            }
        }

        /// <summary>
        /// As 003's Bootstrapper builds it, with the simulated device named in the settings.
        /// </summary>
        private DeviceService CreateService(string simulatedFamily)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            System.IO.File.WriteAllText(SettingsFile, $"<Settings><{DeviceFactoryBase.SimulatedDeviceSetting}>{simulatedFamily}</{DeviceFactoryBase.SimulatedDeviceSetting}></Settings>");
            return new DeviceService(optionsService, fieldListService, new IDeviceFactory[]
            {
                new Seldavex.Lordevan.Devices.Eris.DeviceFactory(DeviceFamily.Eris, new FileAccess(), folder),
                new Seldavex.Lordevan.Devices.Eris.DeviceFactory(DeviceFamily.Puncak, new FileAccess(), folder),
                new Seldavex.Lordevan.Devices.ER36.DeviceFactory()
            });
        }

        private void PutOnDevice(DeviceState state)
        {
            using (var stream = System.IO.File.Create(StateFile))
            {
                new XmlSerializer(typeof(DeviceState)).Serialize(stream, state);
            }
        }

        private DeviceState ReadDevice()
        {
            using (var stream = System.IO.File.OpenRead(StateFile))
            {
                return (DeviceState)new XmlSerializer(typeof(DeviceState)).Deserialize(stream);
            }
        }

        private static byte[] Record(string result)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(TestDetails)).Serialize(stream, new TestDetails {Result = result, ProtocolName = "Quick"});
                return stream.ToArray();
            }
        }

        private async Task<DeviceService> ConnectAsync(DeviceState state)
        {
            PutOnDevice(state);
            var service = CreateService("Eris");
            await service.SearchAndConnectAsync();
            await service.GetHardwareInfo();
            return service;
        }

        [Fact]
        public async Task SearchWithoutAnAttachedDeviceTimesOut()
        {
            var service = CreateService("");

            await Assert.ThrowsAsync<OperationCanceledException>(service.SearchAndConnectAsync);

            Assert.False(service.IsConnected);
        }

        [Fact]
        public async Task DownloadsWhatAwaitsImportUntilItIsMarkedTransferred()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            var newTest = new Test {RawData = Record("PASS")};
            var oldTest = new Test();
            state.Patients.Add(new PatientRecord {PatientId = "P1", Tests = {newTest, oldTest}});
            state.Patients.Add(new PatientRecord {PatientId = "P2", Tests = {new Test()}});
            state.Patients.Add(new PatientRecord {PatientId = "P3"});
            state.UnassignedTests.Add(new Test {RawData = Record("REFER")});
            state.Transferred.AddRange(new[] {state.Patients[0].Guid, oldTest.Guid, state.Patients[1].Guid, state.Patients[1].Tests[0].Guid});
            var service = await ConnectAsync(state);

            Assert.True(service.IsConnected);
            Assert.Equal(DeviceFamily.Eris, service.Family);
            Assert.Equal("Eris", service.Name);
            Assert.Empty((await service.DownloadPatientsAsync(false)).SelectMany(patient => patient.Tests));
            Assert.Equal(2, service.PatientsAwaitingImportCount);

            var patients = await service.DownloadPatientsAsync(true);
            var unassigned = await service.DownloadUnassignedTestsAsync(true);

            Assert.Equal(new[] {"P1", "P3"}, patients.Select(patient => patient.PatientId));
            var test = Assert.Single(patients[0].Tests);
            Assert.Equal(newTest.Guid, test.Guid);
            Assert.Equal(1, service.UnassignedTestsAwaitingImportCount);
            var parsers = new TestDataParserService(new IDataParser[] {new Seldavex.Lordevan.Devices.Eris.DataParser(DeviceFamily.Eris)});
            Assert.Equal("PASS", test.ToTestDetails(parsers).Result);
            Assert.Equal("REFER", unassigned[0].ToTestDetails(parsers).Result);

            await service.MarkAsTransferredAsync(patients, unassigned);

            Assert.Equal(0, service.PatientsAwaitingImportCount);
            Assert.Equal(0, service.UnassignedTestsAwaitingImportCount);
        }

        [Fact]
        public async Task UploadedSettingsAreWhatTheDeviceHoldsAfterwards()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            state.Capacity = 1;
            var service = await ConnectAsync(state);
            optionsService.DeviceOptions.LoginEnabled = true;
            var protocol = new Protocol {Name = "Quick", RawBytes = new byte[] {1, 2}};

            await service.UploadScreenersAsync(new[] {new Screener {Id = "Ann", Password = "pw"}});
            await service.UploadFacilitiesAsync(new[] {new Facility {Text = "Ward 1"}});
            await service.UploadProtocolsAsync(new[] {protocol});
            await service.UploadOptionsAsync();
            await service.UploadMandatoryFieldAsync(Seldavex.Eris.Hardware.PatientField.Ethnicity, true);
            var patient = new PatientRecord {PatientId = "P1"};
            await service.UploadPatientsAsync(new[] {patient});

            Assert.True(service.IsOptionEnabled(Option.ScreenerDialog));
            Assert.False(service.IsOptionEnabled(Option.AutoId));
            Assert.True(service.IsPatientFieldMandatory(Seldavex.Eris.Hardware.PatientField.Ethnicity));
            var device = ReadDevice();
            Assert.Equal("pw", Assert.Single(device.Screeners).Password);
            Assert.Equal(new[] {"Ward 1"}, device.Lists.Single(list => list.List == DeviceList.Facilities).Entries);
            Assert.Equal(protocol.RawBytes, Assert.Single(device.Protocols).RawBytes);
            Assert.Contains(Option.ScreenerDialog, device.Configuration.EnabledOptions);
            Assert.Equal("P1", Assert.Single(device.Patients).PatientId);
            Assert.Empty(await service.DownloadPatientsAsync(false));
            await Assert.ThrowsAsync<OverflowException>(() => service.UploadPatientsAsync(new[] {new PatientRecord()}));
        }

        [Fact]
        public async Task ConnectionLostDuringADownloadFailsItAndDisconnects()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            state.Patients.Add(new PatientRecord {PatientId = "P1"});
            var service = await ConnectAsync(state);
            await service.DownloadPatientsAsync(false);
            var lost = 0;
            service.ConnectionLost += (sender, args) => lost++;

            var download = service.DownloadPatientsAsync(true);
            System.IO.File.Delete(StateFile);

            await Assert.ThrowsAsync<DeviceOperationFailedException>(() => download);
            Assert.Equal(1, lost);
            Assert.False(service.IsConnected);
            Assert.Null(service.PatientsAwaitingImportCount);
            await Assert.ThrowsAsync<DeviceOperationFailedException>(() => service.DownloadPatientsAsync(true));
        }
    }

    public class DataParserTests
    {
        [Fact]
        public void EachFamilysParserReadsItsRecords()
        {
            // As 003's Bootstrapper registers the parsers.
            var parsers = new TestDataParserService(new IDataParser[]
            {
                new Seldavex.Lordevan.Devices.Eris.DataParser(DeviceFamily.Eris), new Seldavex.Lordevan.Devices.Eris.DataParser(DeviceFamily.Puncak),
                new Seldavex.Lordevan.Devices.ER36.DataParser(), new Seldavex.Lordevan.Devices.MB11.DataParser()
            });
            byte[] Record(DeviceFamily family) => Encoding.UTF8.GetBytes($"<TestDetails><Result>PASS</Result><ProtocolName>{family}</ProtocolName></TestDetails>");
            byte[] Abr(string stimulus) => Encoding.UTF8.GetBytes($"<TestData><Protocol><StimulusType>{stimulus}</StimulusType></Protocol></TestData>");

            foreach (var family in new[] {DeviceFamily.Eris, DeviceFamily.Puncak, DeviceFamily.ER36})
            {
                Assert.Equal(family.ToString(), new Test {DeviceFamily = family, RawData = Record(family)}.ToTestDetails(parsers).ProtocolName);
            }

            Assert.Equal("Click", new Test {DeviceFamily = DeviceFamily.MB11, RawData = Abr("Click")}.ToTestDetails(parsers).ProtocolName);
            Assert.Null(new Test {DeviceFamily = DeviceFamily.MB11, RawData = Abr("Chirp")}.ToTestDetails(parsers).ProtocolName);
        }
    }
}

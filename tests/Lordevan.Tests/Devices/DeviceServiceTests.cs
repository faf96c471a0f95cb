/*
 * Tests the device service against the simulated device. Each test names a simulated family in the
 * program's settings and serializes a DeviceState to an XML file in the temporary folder. It then
 * builds the service with the Eris and Puncak factories pointed at that folder and drives it
 * through search, connect and hardware info before checking downloads, transfer marks and
 * connection loss. The second class checks that the parser service hands each test's raw data to
 * the parser registered for its device family.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Utilities;
using SimulatedDevice;
using Xunit;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;
using PatientField = Seldavex.Lordevan.DataModel.PatientField;

namespace Lordevan.Tests.Devices
{
    /// <summary>
    /// The device service over the simulated device, which the program's settings switch on. The
    /// settings file is the program's own, so it is put back as it was after each test.
    /// </summary>
    public class DeviceServiceTests : TempFolderTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own settings
        /// wrapper, and Dispose releases it.
        /// </summary>
        private readonly ProgramDataFiles settings = new ProgramDataFiles(ProgramDataFiles.SettingsFile);

        /// <summary>
        /// The file lies in the temporary folder that the factories are given. The connection-loss
        /// test deletes it to take the device away in the middle of a download.
        /// </summary>
        private string StateFile => Path.Combine(Folder, "SimulatedDevice.Eris.xml");

        public override void Dispose()
        {
            // The settings wrapper is released before the base class runs its own cleanup.
            settings.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// As the Bootstrapper builds it, with the simulated device named in the settings. The
        /// ER36 factory is left out: it keeps its log in the program's data folder.
        /// </summary>
        private DeviceService CreateService(string simulatedFamily)
        {
            // The timeout test passes an empty family here and expects the search to be cancelled,
            // so only a named family gives the service something to connect to.
            ProgramDataFiles.WriteSettings($"<{DeviceFactoryBase.SimulatedDeviceSetting}>{simulatedFamily}</{DeviceFactoryBase.SimulatedDeviceSetting}>");
            // Both device factories share the temporary folder, so whichever family is named in
            // the settings looks for its state there.
            return new DeviceService(new DeviceOptionsService(Persistent<DeviceOptions>()),
                new PatientFieldListService(Persistent<List<PatientField>>(), new PatientFieldsService(Persistent<PatientFields>())), new IDeviceFactory[]
            {
                new Seldavex.Lordevan.Devices.Eris.DeviceFactory(DeviceFamily.Eris, new FileAccess(), Folder),
                new Seldavex.Lordevan.Devices.Eris.DeviceFactory(DeviceFamily.Puncak, new FileAccess(), Folder)
            });
        }

        /// <summary>
        /// Order matters here: the state file has to be complete before the service searches. The
        /// returned service is connected and has read its hardware info, which is what the tests
        /// then check, including Family and Name.
        /// </summary>
        private async Task<DeviceService> ConnectAsync(DeviceState state)
        {
            // Disposing the stream flushes and closes the file before the service is created and
            // reads it.
            using (var stream = System.IO.File.Create(StateFile))
            {
                new XmlSerializer(typeof(DeviceState)).Serialize(stream, state);
            }

            var service = CreateService("Eris");
            await service.SearchAndConnectAsync();
            await service.GetHardwareInfo();
            return service;
        }

        [Fact]
        public async Task SearchWithoutAnAttachedDeviceTimesOut()
        {
            var service = CreateService("");

            // The search ends in OperationCanceledException when no device answers, not in a
            // device error, and it leaves the service disconnected.
            await Assert.ThrowsAsync<OperationCanceledException>(service.SearchAndConnectAsync);

            Assert.False(service.IsConnected);
        }

        [Fact]
        public async Task DownloadsWhatAwaitsImportUntilItIsMarkedTransferred()
        {
            // P1 holds two tests, P2 one, P3 none, and one test belongs to no patient.
            var state = DeviceState.New(DeviceFamily.Eris);
            var newTest = new Test();
            var oldTest = new Test();
            state.Patients.Add(new PatientRecord {PatientId = "P1", Tests = {newTest, oldTest}});
            state.Patients.Add(new PatientRecord {PatientId = "P2", Tests = {new Test()}});
            state.Patients.Add(new PatientRecord {PatientId = "P3"});
            state.UnassignedTests.Add(new Test());
            // Marked as transferred are P1 itself, oldTest, P2 and P2's test. Still awaiting
            // import are P1 (through newTest), P3 (the patient itself) and the unassigned test.
            state.Transferred.AddRange(new[] {state.Patients[0].Guid, oldTest.Guid, state.Patients[1].Guid, state.Patients[1].Tests[0].Guid});
            var service = await ConnectAsync(state);

            Assert.True(service.IsConnected);
            Assert.Equal((DeviceFamily.Eris, "Eris"), (service.Family, service.Name));
            // A download with false brings back no tests. After it, two patients are awaiting
            // import: P1 and P3. P2 is left out because it and all its tests are transferred.
            Assert.Empty((await service.DownloadPatientsAsync(false)).SelectMany(patient => patient.Tests));
            Assert.Equal(2, service.PatientsAwaitingImportCount);

            var patients = await service.DownloadPatientsAsync(true);
            var unassigned = await service.DownloadUnassignedTestsAsync(true);

            // P2 is not downloaded at all, while P3 comes back even though it has no tests.
            Assert.Equal(new[] {"P1", "P3"}, patients.Select(patient => patient.PatientId));
            // Only newTest comes back, because oldTest is already transferred.
            Assert.Equal(newTest.Guid, Assert.Single(patients[0].Tests).Guid);
            Assert.Equal(state.UnassignedTests[0].Guid, Assert.Single(unassigned).Guid);
            Assert.Equal(1, service.UnassignedTestsAwaitingImportCount);

            // Marking what was just downloaded brings both awaiting counts to zero.
            await service.MarkAsTransferredAsync(patients, unassigned);

            Assert.Equal(0, service.PatientsAwaitingImportCount);
            Assert.Equal(0, service.UnassignedTestsAwaitingImportCount);
        }

        [Fact]
        public async Task ConnectionLostDuringADownloadFailsItAndDisconnects()
        {
            var state = DeviceState.New(DeviceFamily.Eris);
            state.Patients.Add(new PatientRecord {PatientId = "P1"});
            var service = await ConnectAsync(state);
            // This first download fills PatientsAwaitingImportCount, so its later return to null
            // shows that the count was reset when the connection was lost.
            await service.DownloadPatientsAsync(false);
            var lost = 0;
            service.ConnectionLost += (sender, args) => lost++;

            // The download is started but not awaited before the file is deleted, so the running
            // download is the one that loses the device.
            var download = service.DownloadPatientsAsync(true);
            System.IO.File.Delete(StateFile);

            await Assert.ThrowsAsync<DeviceOperationFailedException>(() => download);
            // The handler counts how many times the event is raised; the test expects exactly one
            // ConnectionLost.
            Assert.Equal(1, lost);
            Assert.False(service.IsConnected);
            Assert.Null(service.PatientsAwaitingImportCount);
            // After the loss, a new download fails with the same exception instead of
            // reconnecting.
            await Assert.ThrowsAsync<DeviceOperationFailedException>(() => service.DownloadPatientsAsync(true));
        }
    }

    public class DataParserTests
    {
        [Fact]
        public void EachFamilysParserReadsItsRecords()
        {
            // As the Bootstrapper registers the parsers.
            var parsers = new TestDataParserService(new IDataParser[]
            {
                new Seldavex.Lordevan.Devices.Eris.DataParser(DeviceFamily.Eris), new Seldavex.Lordevan.Devices.Eris.DataParser(DeviceFamily.Puncak),
                new Seldavex.Lordevan.Devices.ER36.DataParser(), new Seldavex.Lordevan.Devices.MB11.DataParser()
            });
            // Builds the record shape the Eris, Puncak and ER36 parsers read, with the family's
            // name as the protocol name so each parser's result can be told apart.
            byte[] Record(DeviceFamily family) => Encoding.UTF8.GetBytes($"<TestDetails><Result>PASS</Result><ProtocolName>{family}</ProtocolName></TestDetails>");
            // MB11 data has a different shape, in which the protocol name comes from the stimulus
            // type.
            byte[] Abr(string stimulus) => Encoding.UTF8.GetBytes($"<TestData><Protocol><StimulusType>{stimulus}</StimulusType></Protocol></TestData>");

            foreach (var family in new[] {DeviceFamily.Eris, DeviceFamily.Puncak, DeviceFamily.ER36})
            {
                // The test's DeviceFamily picks the parser, and each family gets back its own
                // name.
                Assert.Equal(family.ToString(), new Test {DeviceFamily = family, RawData = Record(family)}.ToTestDetails(parsers).ProtocolName);
            }

            Assert.Equal("Click", new Test {DeviceFamily = DeviceFamily.MB11, RawData = Abr("Click")}.ToTestDetails(parsers).ProtocolName);
            // An unrecognised stimulus such as Chirp gives no protocol name instead of an error.
            Assert.Null(new Test {DeviceFamily = DeviceFamily.MB11, RawData = Abr("Chirp")}.ToTestDetails(parsers).ProtocolName);
            // A truncated document makes ToTestDetails throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new Test {DeviceFamily = DeviceFamily.MB11, RawData = Encoding.UTF8.GetBytes("<TestData><Protocol>")}.ToTestDetails(parsers));
        }
    }
}

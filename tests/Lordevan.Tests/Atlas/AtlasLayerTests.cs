using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IA.Atlas.Adapter;
using IA.Database.AtlasDatabase;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Extensions;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Atlas
{
    /// <summary>
    /// The program's Atlas layer over the host platform stand-in, each test on its own store file
    /// (named by ATLAS_DATA_FILE, so tests on the stand-in share one collection and never run together).
    /// </summary>
    [Collection("Atlas store file")]
    public class AtlasLayerTests : IDisposable
    {
        private readonly string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Atlas.xml");
        private IAtlasAdapter adapter;
        private AuditLogService auditLog;
        private PatientDataStore store;

        public AtlasLayerTests()
        {
            Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", file);
            Connect();
        }

        public void Dispose() => Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", null);

        /// <summary>
        /// As 003's Bootstrapper registers the store after the initializer created the database.
        /// </summary>
        private void Connect()
        {
            AtlasDatabase.Create("9d990f36-c0c1-4c82-bbf2-43013cf017e4");
            adapter = AtlasDatabase.Adapter;
            auditLog = new AuditLogService(new DbLog(adapter), adapter);
            store = new PatientDataStore(new PatientRepository(adapter), new SessionRepository(adapter), auditLog);
        }

        private static PatientRecord NewPatient(string patientId) => new PatientRecord
        {
            PatientId = patientId,
            LastName = "Doe",
            BirthDate = new DateTime(2024, 3, 1),
            AdditionalInformation = { PrimaryCareProvider = "Dr. Who", RiskFactors = { new RiskFactor { Description = "NICU", IsRisk = true } } }
        };

        private static Test NewTest(int day) => new Test { Date = new DateTime(2024, 3, day), Method = TestMethod.DPOAE, Side = EarSide.Left };

        [Fact]
        public void APatientIsCreatedReadFoundUpdatedAndDeleted()
        {
            var patient = NewPatient("P-1");
            store.Create(patient, false);
            var updates = new List<int>();
            store.PatientUpdated += (_, args) => updates.Add(args.Patient.Id);

            var read = store.Read(patient.Id);
            Assert.Equal(("P-1", "Doe", "NICU"), (read.PatientId, read.LastName, read.AdditionalInformation.RiskFactors.Single().Description));
            Assert.Equal(patient.Id, store.Query("P-1").Single().Id);
            Assert.Equal(patient.Id, store.Query(patient.Guid).Single().Id);
            Assert.Empty(store.Query("P-2"));
            Assert.Equal(new[] { "Dr. Who" }, store.QueryPhysicians());

            read.FirstName = "Jane";
            store.Update(read, false);
            store.SetPinnedPatient(read.Id);
            Assert.Equal(("Jane", true), (store.Read(patient.Id).FirstName, store.Read(patient.Id).IsPinned));
            Assert.Equal(new[] { patient.Id, patient.Id }, updates);

            store.Delete(patient.Id);
            Assert.Null(store.Read(patient.Id));
            Assert.Empty(store.Query("P-1"));
        }

        [Fact]
        public void AppendedTestsAreReadBackWithThePatientAndAKnownTestIsSkippedOnlyOnRequest()
        {
            var patient = NewPatient("P-1");
            patient.Tests.Add(NewTest(3));
            store.Create(patient, true);
            var known = patient.Tests[0];

            Assert.Equal(1, store.AppendTests(patient.Id, new List<Test> { NewTest(2), known }, true, true));
            Assert.Equal(2, store.AppendTests(patient.Id, new List<Test> { NewTest(4), known }, false, false));

            var tests = store.Read(patient.Id).Tests;
            Assert.Equal(new[] { 2, 3, 3, 4 }, tests.Select(t => t.Date.Day));
            Assert.All(tests, t => Assert.Equal(patient.Id, t.PatientRecord.Id));
            Assert.Equal(4, tests.Select(t => t.Id).Distinct().Count());
            Assert.Throws<KeyNotFoundException>(() => store.AppendTests(patient.Id + 100, new List<Test> { NewTest(5) }, false, false));
        }

        [Fact]
        public void EachNewPatientIdOutcome()
        {
            var patient = NewPatient("P-1");
            store.Create(patient, false);

            Assert.Equal(PatientIdUpdateStatus.Invalid, store.ValidateNewPatientId(null, " "));
            Assert.Equal(PatientIdUpdateStatus.PatientIdTooLong, store.ValidateNewPatientId(null, new string('1', PatientDataStore.MaxPatientIdLength + 1)));
            Assert.Equal(PatientIdUpdateStatus.Duplicate, store.ValidateNewPatientId(new PatientRecord(), "P-1"));
            Assert.Equal(PatientIdUpdateStatus.Ok, store.ValidateNewPatientId(patient, "P-1"));
            Assert.Equal(PatientIdUpdateStatus.Ok, store.ValidateNewPatientId(null, new string('1', PatientDataStore.MaxPatientIdLength)));
        }

        [Fact]
        public void SettingsAreRestoredAndEncryptedOnesAreUnreadableInTheStore()
        {
            // As 003's Bootstrapper registers "ScreenerList" and the encrypted upload settings.
            var screeners = new SettingsRepository<List<Screener>>(adapter, "ScreenerList");
            var secrets = new EncryptedSettingsRepository<List<Account>>(adapter, "FtpUploadSettings");
            Assert.Throws<PersistentFailedException>(() => screeners.Restore());

            screeners.Store(new List<Screener> { new Screener { Id = "S1" } });
            secrets.Store(new List<Account> { new Account { AccountName = "ftp", Password = "secret-word" } });

            Assert.Equal("S1", new SettingsRepository<List<Screener>>(adapter, "ScreenerList").Restore().Single().Id);
            Assert.Equal("secret-word", new EncryptedSettingsRepository<List<Account>>(adapter, "FtpUploadSettings").Restore().Single().Password);
            Assert.Contains("S1", adapter.GetSetting("ScreenerList"));
            Assert.DoesNotContain("secret-word", System.IO.File.ReadAllText(file));
            Assert.Null(new AtlasAdapter("another application").GetSetting("ScreenerList"));
        }

        [Fact]
        public void ChangesAreAuditedFilteredSortedPagedAndDeleted()
        {
            var first = NewPatient("P-1");
            store.Create(first, false);
            var second = NewPatient("P-2");
            store.Create(second, false);
            store.AppendTests(second.Id, new List<Test> { NewTest(2) }, false, false);
            first.LastName = "Roe";
            store.Update(first, false);

            var changes = auditLog.GetPatientLogs(true, false, "P-1", null, null, null, AuditLogSortProperty.CreatedDateTime, SortOrder.Descending, 0, 1);
            Assert.Equal(("Patient", "Updated", "LastName", "Doe", "Roe", "Administrator"),
                (changes[0].Entity, changes[0].Label, changes[0].Property, changes[0].OldValue, changes[0].NewValue, changes[0].User));
            var risk = auditLog.GetPatientLogs(true, false, "P-1", null, null, null, AuditLogSortProperty.CreatedDateTime, SortOrder.Ascending, 0, 100)
                .Single(e => e.DataType == nameof(RiskFactor));
            Assert.Equal(("NICU", "", "True"), (risk.Property, risk.OldValue, risk.NewValue));

            var testChanges = auditLog.GetPatientLogs(false, true, null, null, null, null, AuditLogSortProperty.PatientId, SortOrder.Ascending, 0, 100);
            Assert.All(testChanges, e => Assert.Equal(("Test", "P-2"), (e.Entity, e.PatientId)));
            Assert.Contains(testChanges, e => e.Property == "Side" && e.NewValue == "Left");
            Assert.Equal(0, auditLog.GetPatientLogCount(true, true, null, null, DateTime.Now.AddMinutes(1), null));

            var all = auditLog.GetPatientLogCount(true, true, null, null, null, null);
            var byPatient = auditLog.GetPatientLogs(true, true, null, null, null, null, AuditLogSortProperty.PatientId, SortOrder.Descending, 0, (int)all);
            Assert.Equal("P-2", byPatient.First().PatientId);
            Assert.Equal("P-1", byPatient.Last().PatientId);
            var page = auditLog.GetPatientLogs(true, true, null, null, null, null, AuditLogSortProperty.PatientId, SortOrder.Descending, 2, 3);
            Assert.Equal(byPatient.Skip(2).Take(3).Select(e => e.Id), page.Select(e => e.Id));

            auditLog.DeleteLogEntries(page.Select(e => e.Id).ToList());
            Assert.Equal(all - 3, auditLog.GetPatientLogCount(true, true, null, null, null, null));
        }

        [Fact]
        public void UploadsAreCountedAndPagedByTargetNewestFirst()
        {
            // As 003's Bootstrapper registers it.
            var uploads = new UploadLoggingService(new DbLog(adapter), adapter);
            uploads.Log(UploadTarget.FtpServer, "a.xml", true, null);
            uploads.Log(UploadTarget.WebDav, "b.xml", false, "refused");
            uploads.Log(UploadTarget.FtpServer, "c.xml", true, null);

            Assert.Equal(2, uploads.GetUploadLogCount(UploadTarget.FtpServer));
            Assert.Equal(new[] { "c.xml" }, uploads.GetUploadLogs(UploadTarget.FtpServer, 0, 1).Select(e => e.FileName));
            Assert.Equal(new[] { "a.xml" }, uploads.GetUploadLogs(UploadTarget.FtpServer, 1, 1).Select(e => e.FileName));
        }

        [Fact]
        public void DataIsStillThereAfterTheDatabaseIsCreatedAgainOnTheSameFile()
        {
            var patient = NewPatient("P-1");
            patient.Tests.Add(NewTest(2));
            store.Create(patient, false);
            new SettingsRepository<List<string>>(adapter, "FacilityList").Store(new List<string> { "Ward" });

            Connect();

            Assert.Single(store.Read(patient.Id).Tests);
            Assert.Equal("Ward", new SettingsRepository<List<string>>(adapter, "FacilityList").Restore().Single());
            Assert.NotEqual(0, auditLog.GetPatientLogCount(true, true, "P-1", null, null, null));
        }

        [Fact]
        public void TimeOfBirthAndDatesKeepTheirTextForms()
        {
            DateTime? time = new DateTime(2024, 3, 1, 7, 45, 30);
            Assert.Equal("07:45", time.ToTime());
            Assert.Equal(new TimeSpan(7, 45, 0), "07:45".FromTimeToDateTime()?.TimeOfDay);
            Assert.Null(((DateTime?)null).ToTime().FromTimeToDateTime());
            Assert.Null("7 o'clock".FromTimeToDateTime());
            Assert.Equal("2024-03-01T07:45:30", time.Value.ToISO8601String());
        }
    }
}

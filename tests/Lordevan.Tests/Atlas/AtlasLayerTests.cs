/*
 * Checks the patient store, the settings repositories and the audit log against the adapter and
 * store that the StoreTests base provides. Each test builds patients with NewPatient and NewTest,
 * writes them through Store, and reads, queries or audits them back. The audit log is read through
 * a fresh AuditLogService on the same adapter. The last test builds the store again with Connect
 * and checks that patients, settings and audit entries come back from the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IA.Atlas.Adapter;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Atlas
{
    /// <summary>
    /// The program's Atlas layer over the host platform stand-in, each test on its own store file.
    /// </summary>
    public class AtlasLayerTests : StoreTests
    {
        /// <summary>
        /// Built anew on every access, over a DbLog and the same adapter as Store, so each query
        /// sees whatever the store holds at that moment.
        /// </summary>
        private AuditLogService AuditLog => new AuditLogService(new DbLog(Adapter), Adapter);

        /// <summary>
        /// One patient with a primary care provider and a single risk factor; QueryPhysicians
        /// returns the provider, and the risk factor yields its own audit entry in the audit test.
        /// </summary>
        private static PatientRecord NewPatient(string patientId) => new PatientRecord
        {
            PatientId = patientId,
            LastName = "Doe",
            BirthDate = new DateTime(2024, 3, 1),
            AdditionalInformation = { PrimaryCareProvider = "Dr. Who", RiskFactors = { new RiskFactor { Description = "NICU", IsRisk = true } } }
        };

        /// <summary>
        /// Only the day varies, so the read-back order by date shows up directly in the day
        /// numbers.
        /// </summary>
        private static Test NewTest(int day) => new Test { Date = new DateTime(2024, 3, day), Method = TestMethod.DPOAE, Side = EarSide.Left };

        [Fact]
        public void APatientIsCreatedReadFoundUpdatedAndDeleted()
        {
            var patient = NewPatient("P-1");
            Store.Create(patient, false);
            var updates = new List<int>();
            // Subscribed after Create, so the two entries expected at the end come from the Update
            // and SetPinnedPatient calls, each carrying the patient's Id.
            Store.PatientUpdated += (_, args) => updates.Add(args.Patient.Id);

            var read = Store.Read(patient.Id);
            Assert.Equal(("P-1", "Doe", "NICU"), (read.PatientId, read.LastName, read.AdditionalInformation.RiskFactors.Single().Description));
            // Query finds the record both by its patient ID text and, through its other overload,
            // by its Guid; an unknown ID gives an empty result.
            Assert.Equal(patient.Id, Store.Query("P-1").Single().Id);
            Assert.Equal(patient.Id, Store.Query(patient.Guid).Single().Id);
            Assert.Empty(Store.Query("P-2"));
            Assert.Equal(new[] { "Dr. Who" }, Store.QueryPhysicians());

            read.FirstName = "Jane";
            Store.Update(read, false);
            Store.SetPinnedPatient(read.Id);
            Assert.Equal(("Jane", true), (Store.Read(patient.Id).FirstName, Store.Read(patient.Id).IsPinned));
            Assert.Equal(new[] { patient.Id, patient.Id }, updates);

            // After Delete, Read returns null and the patient ID no longer matches anything.
            Store.Delete(patient.Id);
            Assert.Null(Store.Read(patient.Id));
            Assert.Empty(Store.Query("P-1"));
        }

        [Fact]
        public void AppendedTestsAreReadBackWithThePatientAndAKnownTestIsSkippedOnlyOnRequest()
        {
            var patient = NewPatient("P-1");
            patient.Tests.Add(NewTest(3));
            Store.Create(patient, true);
            var known = patient.Tests[0];

            // With both flags set, the already stored test is skipped, so only the day-2 test is
            // appended and the count is 1; with both clear, the same test is stored again, giving
            // 2.
            Assert.Equal(1, Store.AppendTests(patient.Id, new List<Test> { NewTest(2), known }, true, true));
            Assert.Equal(2, Store.AppendTests(patient.Id, new List<Test> { NewTest(4), known }, false, false));

            var tests = Store.Read(patient.Id).Tests;
            // Read back in date order: 2 and 4 come from the appends, and 3 appears twice because
            // the known test was added a second time with its own Id, as the distinct count of
            // four shows.
            Assert.Equal(new[] { 2, 3, 3, 4 }, tests.Select(t => t.Date.Day));
            Assert.All(tests, t => Assert.Equal(patient.Id, t.PatientRecord.Id));
            Assert.Equal(4, tests.Select(t => t.Id).Distinct().Count());
            // An Id with no stored patient behind it makes AppendTests throw KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => Store.AppendTests(patient.Id + 100, new List<Test> { NewTest(5) }, false, false));
        }

        [Fact]
        public void EachNewPatientIdOutcome()
        {
            var patient = NewPatient("P-1");
            Store.Create(patient, false);

            // Whitespace only is Invalid, and one character over MaxPatientIdLength is too long
            // while exactly the maximum passes; an ID held by another record is a Duplicate, but
            // the patient that already owns it may keep it.
            Assert.Equal(PatientIdUpdateStatus.Invalid, Store.ValidateNewPatientId(null, " "));
            Assert.Equal(PatientIdUpdateStatus.PatientIdTooLong, Store.ValidateNewPatientId(null, new string('1', PatientDataStore.MaxPatientIdLength + 1)));
            Assert.Equal(PatientIdUpdateStatus.Duplicate, Store.ValidateNewPatientId(new PatientRecord(), "P-1"));
            Assert.Equal(PatientIdUpdateStatus.Ok, Store.ValidateNewPatientId(patient, "P-1"));
            Assert.Equal(PatientIdUpdateStatus.Ok, Store.ValidateNewPatientId(null, new string('1', PatientDataStore.MaxPatientIdLength)));
        }

        [Fact]
        public void SettingsAreRestoredAndEncryptedOnesAreUnreadableInTheStore()
        {
            // As the Bootstrapper registers "ScreenerList" and the encrypted upload settings.
            var screeners = new SettingsRepository<List<Screener>>(Adapter, "ScreenerList");
            var secrets = new EncryptedSettingsRepository<List<Account>>(Adapter, "FtpUploadSettings");
            // Nothing has been stored under the key yet, so Restore throws instead of giving an
            // empty list.
            Assert.Throws<PersistentFailedException>(() => screeners.Restore());

            screeners.Store(new List<Screener> { new Screener { Id = "S1" } });
            secrets.Store(new List<Account> { new Account { AccountName = "ftp", Password = "secret-word" } });

            // Fresh repositories restore the values, so they come from the adapter and not from
            // the instances that stored them.
            Assert.Equal("S1", new SettingsRepository<List<Screener>>(Adapter, "ScreenerList").Restore().Single().Id);
            Assert.Equal("secret-word", new EncryptedSettingsRepository<List<Account>>(Adapter, "FtpUploadSettings").Restore().Single().Password);
            // The plain setting can be read as raw text, whereas the password must not appear
            // anywhere in the store file on disk.
            Assert.Contains("S1", Adapter.GetSetting("ScreenerList"));
            Assert.DoesNotContain("secret-word", System.IO.File.ReadAllText(Path.Combine(Folder, "Atlas.xml")));
            // An adapter for a different application name does not see this application's setting.
            Assert.Null(new AtlasAdapter("another application").GetSetting("ScreenerList"));
        }

        [Fact]
        public void ChangesAreAuditedFilteredSortedPagedAndDeleted()
        {
            var first = NewPatient("P-1");
            Store.Create(first, false);
            var second = NewPatient("P-2");
            Store.Create(second, false);
            Store.AppendTests(second.Id, new List<Test> { NewTest(2) }, false, false);
            first.LastName = "Roe";
            Store.Update(first, false);

            // The first flag selects patient entries and the second test entries, as the test-only
            // query below shows; newest first with a page of one returns the last-name change.
            var changes = AuditLog.GetPatientLogs(true, false, "P-1", null, null, null, AuditLogSortProperty.CreatedDateTime, SortOrder.Descending, 0, 1);
            Assert.Equal(("Patient", "Updated", "LastName", "Doe", "Roe", "Administrator"),
                (changes[0].Entity, changes[0].Label, changes[0].Property, changes[0].OldValue, changes[0].NewValue, changes[0].User));
            var risk = AuditLog.GetPatientLogs(true, false, "P-1", null, null, null, AuditLogSortProperty.CreatedDateTime, SortOrder.Ascending, 0, 100)
                .Single(e => e.DataType == nameof(RiskFactor));
            // A risk factor entry names the risk in Property and records IsRisk as the new value,
            // with an empty old value for its creation.
            Assert.Equal(("NICU", "", "True"), (risk.Property, risk.OldValue, risk.NewValue));

            var testChanges = AuditLog.GetPatientLogs(false, true, null, null, null, null, AuditLogSortProperty.PatientId, SortOrder.Ascending, 0, 100);
            Assert.All(testChanges, e => Assert.Equal(("Test", "P-2"), (e.Entity, e.PatientId)));
            Assert.Contains(testChanges, e => e.Property == "Side" && e.NewValue == "Left");
            // A date bound one minute ahead of now excludes every entry.
            Assert.Equal(0, AuditLog.GetPatientLogCount(true, true, null, null, DateTime.Now.AddMinutes(1), null));

            var all = AuditLog.GetPatientLogCount(true, true, null, null, null, null);
            var byPatient = AuditLog.GetPatientLogs(true, true, null, null, null, null, AuditLogSortProperty.PatientId, SortOrder.Descending, 0, (int)all);
            Assert.Equal("P-2", byPatient.First().PatientId);
            Assert.Equal("P-1", byPatient.Last().PatientId);
            // Skipping 2 and taking 3 returns exactly the third to fifth entries of the full
            // sorted list, in the same order.
            var page = AuditLog.GetPatientLogs(true, true, null, null, null, null, AuditLogSortProperty.PatientId, SortOrder.Descending, 2, 3);
            Assert.Equal(byPatient.Skip(2).Take(3).Select(e => e.Id), page.Select(e => e.Id));

            AuditLog.DeleteLogEntries(page.Select(e => e.Id).ToList());
            Assert.Equal(all - 3, AuditLog.GetPatientLogCount(true, true, null, null, null, null));
        }

        [Fact]
        public void DataIsStillThereAfterTheDatabaseIsCreatedAgainOnTheSameFile()
        {
            var patient = NewPatient("P-1");
            patient.Tests.Add(NewTest(2));
            Store.Create(patient, false);
            new SettingsRepository<List<string>>(Adapter, "FacilityList").Store(new List<string> { "Ward" });

            // Connect builds the database again over the same folder; everything below is read
            // from what the file kept.
            Connect();

            Assert.Single(Store.Read(patient.Id).Tests);
            Assert.Equal("Ward", new SettingsRepository<List<string>>(Adapter, "FacilityList").Restore().Single());
            Assert.NotEqual(0, AuditLog.GetPatientLogCount(true, true, "P-1", null, null, null));
        }
    }
}

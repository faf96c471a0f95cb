/*
 * Tests patient import from files from start to end. Each test reads an XML or HiTrack file
 * through an ImportService built over the shared test store and an ImportFilePatientDataStore that
 * holds both readers. It then selects every listed patient and imports them with the existing
 * patient winning merges. Conflicts go to a callback that the XML test answers per patient ID and
 * the HiTrack test forbids. The tests then compare the returned summary with what the store holds.
 * A file that does not parse in the chosen format must be refused, and no patients are listed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FileHelpers;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Utilities;
using Xunit;
using File = System.IO.File;
using ImportService = Seldavex.Lordevan.Services.Import.ImportService;

namespace Lordevan.Tests.Import
{
    public class FileImportTests : StoreTests
    {
        /// <summary>
        /// Set up in the constructor. xUnit builds a new class instance for each test, so each test
        /// gets its own service and its own list state.
        /// </summary>
        private readonly ImportService importService;

        public FileImportTests()
        {
            // As the Bootstrapper registers the readers and the file store; the Patients module builds the service.
            var readers = new IImportFileReader[] { new XmlImportFileReader(), new HiTrackImportFileReader(new FileHelperAsyncEngine<HiTrackImportFilePatient>(Encoding.UTF8)) };
            // Both readers are passed in, so either format can be read here. The service imports
            // into the same Store that the assertions read back through Stored.
            importService = new ImportService(Store, new ImportFilePatientDataStore(readers));
        }

        /// <summary>
        /// The patients are imported in the list's order, by first name.
        /// </summary>
        private async Task<ImportSummary> ImportAll(FileFormat format, string file, System.Func<IPatientOverview, List<MergedData>, Task<MergeConflictResolutionData>> callback)
        {
            // A failed read returns false. Asserting true here stops a test early instead of
            // letting it import an empty list.
            Assert.True(await importService.ReadFileAsync(format, file, null));
            // Ticking every overview makes ImportSelectedAsync take each patient the read listed,
            // in the file's order.
            importService.PatientListService.AreAllSelected = true;
            // Every import in this class uses ExistingPatientWins as its merge strategy.
            return await importService.ImportSelectedAsync(callback, MergeStrategy.ExistingPatientWins);
        }

        /// <summary>
        /// A value missing on either side, the gender included, is no conflict.
        /// </summary>
        [Fact]
        public async Task HiTrackFileCreatesNewPatientsAndMergesWithoutConflictAutomatically()
        {
            // P1 is stored before the import, so the file's P1 row updates it. P2 exists only in
            // the file and is created.
            var stored = Patient("P1", "Doe", "Jane");
            stored.AdditionalInformation.Insurance = "Medicaid";
            Store.Create(stored, false);
            var file = Path.Combine(Folder, "patients.txt");
            // Tab-separated HiTrack rows. P1's row leaves most columns empty, and P2's row fills
            // all but one.
            File.WriteAllLines(file, new[]
            {
                "P1\tDoe\tJane\t\t2024-03-01\t\t\t\t\t\tP\tDr. Who\t\t\tW\t\t\t",
                "P2\tRoe\tAnn\tF\t2024-02-01\t08:15\tRoe\tMary\t\tN\tM\tDr. Who\tT2\tH2\tB\tH\t12345\t555"
            });

            // The callback throws, so any conflict handed to it fails the test.
            var summary = await ImportAll(FileFormat.HiTrack, file, (_, __) => throw new Xunit.Sdk.XunitException("No conflict expected"));

            // One patient created (P2) and one updated (P1). The expected text is written with
            // CRLF and converted, so it matches the platform's line ending.
            Assert.Equal("New patients: 1\r\nUpdated patients: 1".Replace("\r\n", System.Environment.NewLine), summary.ToReadableSummary());
            // P1 gains the provider from its row and keeps the insurance that was stored before
            // the import.
            Assert.Equal(new[] { "Dr. Who", "Medicaid" }, new[] { Stored("P1").AdditionalInformation.PrimaryCareProvider, Stored("P1").AdditionalInformation.Insurance });
            var created = Stored("P2").AdditionalInformation;
            // The created patient's coded columns are expected as these display texts, while the
            // regional ID and the mother's first name come through as written.
            Assert.Equal(new[] { "NICU", "Medicaid", "Black or African American", "Hispanic or Latino", "H2", "Mary" },
                new[] { created.NurseryType, created.Insurance, created.Race, created.Ethnicity, created.RegionalUniqueId, created.MothersFirstName });
        }

        [Fact]
        public async Task XmlFileConflictsAreMergedSkippedKeptBothOrCancelled()
        {
            // Each of these five stored patients differs in one name from the file's record with
            // the same ID, so each raises a conflict. P5 exists only in the file.
            foreach (var patient in new[] { Patient("P1", "Doe", "Ada"), Patient("P2", "Roe", "Bea"), Patient("P3", "Poe", "Cy"), Patient("P6", "Koe", "Deb"), Patient("P4", "Loe", "Dee") })
            {
                Store.Create(patient, false);
            }

            var file = Path.Combine(Folder, "patients.xml");
            // The list's order is the import order, which the status assertion depends on. The
            // file's P1 and P3 each carry one test.
            Persistent<List<PatientRecord>>("patients.xml").Store(new List<PatientRecord>
            {
                Patient("P1", "Doe", "Adah", Test(2)), Patient("P2", "Rowe", "Bea"), Patient("P3", "Poe", "Cyd", Test(3)), Patient("P6", "Kowe", "Deb"), Patient("P4", "Low", "Dee"), Patient("P5", "New", "Eve")
            });
            // The answers: P1 merges taking the new first name, P2 is skipped, P3 merges into a
            // new target ID P3-2 with a fresh MergedData, P6 keeps both records, and P4 cancels
            // the import.
            var answers = new Dictionary<string, System.Func<MergedData, MergeConflictResolutionData>>
            {
                { "P1", data => { data.MergedProperties.FirstName = MergeSource.New; return new MergeConflictResolutionData { Resolution = ConflictResolution.Merge, MergedData = data }; } },
                { "P2", data => new MergeConflictResolutionData { Resolution = ConflictResolution.Skip } },
                { "P3", data => { data.MergedProperties.TargetPatientId = "P3-2"; return new MergeConflictResolutionData { Resolution = ConflictResolution.Merge, MergedData = new MergedData { MergedProperties = data.MergedProperties } }; } },
                { "P6", data => new MergeConflictResolutionData { Resolution = ConflictResolution.KeepBoth, MergedData = data } },
                { "P4", data => new MergeConflictResolutionData { Resolution = ConflictResolution.Cancel } }
            };

            // Single() also asserts that each conflict offers exactly one merged candidate.
            var summary = await ImportAll(FileFormat.Xml, file, (overview, mergedData) => Task.FromResult(answers[overview.PatientId](mergedData.Single())));

            // Six records give only four results: P1 merged, P2 skipped, and P3 and P6 counted as
            // new. The cancel at P4 ends the run, so neither P4 nor P5 gets a result.
            Assert.Equal(new[] { PatientImportStatus.Merged, PatientImportStatus.Skipped, PatientImportStatus.New, PatientImportStatus.New }, summary.Results.Select(r => r.Status));
            Assert.Equal("Adah", Stored("P1").FirstName);
            // P1 was stored with no tests and gains the file's one test through the merge.
            Assert.Single(Stored("P1").Tests);
            Assert.Equal("Roe", Stored("P2").LastName);
            // Merging into the new ID P3-2 leaves P3 untouched and creates P3-2 with the file's
            // first name.
            Assert.Equal(new[] { "Cy", "Cyd" }, new[] { Stored("P3").FirstName, Stored("P3-2").FirstName });
            Assert.Single(Stored("P3-2").Tests);
            // Keep both stores a second record under P6, so the query returns both last names.
            Assert.Equal(new[] { "Koe", "Kowe" }, Store.Query("P6").Select(p => p.LastName).OrderBy(n => n));
            // After the cancel, P4 keeps its stored last name and P5 is never created.
            Assert.Equal("Loe", Stored("P4").LastName);
            Assert.Empty(Store.Query("P5"));
        }

        [Fact]
        public async Task UnreadableImportFileIsReported()
        {
            var file = Path.Combine(Folder, "patients.xml");
            // Tab-separated text under an .xml name, which the XML reader must fail to parse.
            File.WriteAllText(file, "P1\tDoe");

            Assert.False(await importService.ReadFileAsync(FileFormat.Xml, file, null));
            // The failed read leaves the patient list empty.
            Assert.Empty(importService.PatientListService.PatientOverviews);
        }
    }
}

/*
 * Tests exporting tests to XML and HiTrack files, plain or encrypted. Each export follows the
 * order NewExport, then Export for each test, then FinishExport, and the file is read back with
 * the program's own readers. A second test checks that the automatic export adds each new batch to
 * the same file. Incomplete tests are excluded in the settings. The screener and facility lists
 * map "Anna" to "S7" and "North" to "N1", and HiTrack lines show those codes while XML keeps the
 * names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FileHelpers;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Export.HiTrack;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Export
{
    public class ExportTests : TempFolderTests
    {
        private readonly ExportService exportService;

        public ExportTests()
        {
            // As the Bootstrapper registers the service; the patient list service and the upload
            // provider play no part in writing the file, and tests not stored yet are not marked in the store.
            exportService = new ExportService(new ExportSettingsService(new StaticValueProvider<ExportSettingsService.Data>(new ExportSettingsService.Data { AreIncompleteTestsExcluded = true })),
                new TestListService(null, null, new TestDataParserService(new IDataParser[0])), null, null, List(new Screener { Id = "Anna", Code = "S7" }), List(new Facility { Code = "N1", Text = "North" }), List<PatientDetailField>(),
                List<PhysicianDescription>(), List<InsuranceDescription>(), List<RaceDescription>(), List<NurseryTypeDescription>());
        }

        /// <summary>
        /// All the tests from one call share a single patient. RawData holds one byte, 7, so the
        /// XML read-back can show it.
        /// </summary>
        private static List<Test> Tests(string patientId, params EarSide[] sides)
        {
            var patient = new PatientRecord { Id = 1, PatientId = patientId, LastName = "Doe", Gender = Gender.Female, BirthDate = new System.DateTime(2024, 3, 1) };
            patient.AdditionalInformation.Insurance = "Medicaid";
            return sides.Select(side => new Test
            {
                Date = new System.DateTime(2024, 3, 2, 9, 45, 0), Side = side, Method = TestMethod.DPOAE, ScreeningStage = ScreeningStage.Inpatient,
                Screener = "Anna", Facility = "North", RawData = new byte[] { 7 }, PatientRecord = patient
            }).ToList();
        }

        /// <summary>
        /// The patients and tests of a file as the program reads it back: XML through the import
        /// reader, HiTrack with the exporter's record, an encrypted file decrypted first.
        /// </summary>
        private string[] ReadBack(FileFormat format, string file, bool encrypted)
        {
            if (encrypted)
            {
                // The encrypted file is decrypted into a file beside it, which is then read
                // instead.
                var plain = file + ".plain";
                ExportCryptService.DecryptExportFile(file, plain);
                file = plain;
            }

            // XML lines show the insurance name, the ear side and the raw byte. HiTrack lines show
            // the codes the exporter writes instead, for example "M", "L" and "R".
            return format == FileFormat.Xml
                ? new XmlImportFileReader().Read(file).SelectMany(p => p.Tests.Select(t => $"{p.PatientId} {p.AdditionalInformation.Insurance} {t.Side} {t.Method} {t.Screener} {t.RawData[0]} {t.Date:HH:mm}")).ToArray()
                : new FileHelperEngine<HiTrackRecord>(Encoding.UTF8).ReadFile(file).Select(r => $"{r.PatientId} {r.Insurance} {r.Ear} {r.Method} {r.Screener} {r.Facility} {r.TestDate:HH:mm}").ToArray();
        }

        [Theory]
        [InlineData(FileFormat.Xml, false, "P1 Medicaid Left DPOAE Anna 7 09:45", "P1 Medicaid Right DPOAE Anna 7 09:45")]
        [InlineData(FileFormat.Xml, true, "P1 Medicaid Left DPOAE Anna 7 09:45", "P1 Medicaid Right DPOAE Anna 7 09:45")]
        [InlineData(FileFormat.HiTrack, false, "P1 M L DPOAE S7 N1 09:45", "P1 M R DPOAE S7 N1 09:45")]
        [InlineData(FileFormat.HiTrack, true, "P1 M L DPOAE S7 N1 09:45", "P1 M R DPOAE S7 N1 09:45")]
        public void TwoTestsAreExportedAndReadBack(FileFormat format, bool encrypted, string first, string second)
        {
            // The extension depends on both the format and the encryption, so each case writes its
            // own kind of file.
            var file = Path.Combine(Folder, $"export.{FileFormatProvider.GetExtension(format, encrypted)}");
            var tests = Tests("P1", EarSide.Left, EarSide.Right);
            // This incomplete test is excluded by the settings, so the file holds two lines and
            // its IsExported stays false.
            tests.Add(new Test { IsIncomplete = true, PatientRecord = tests[0].PatientRecord });

            exportService.NewExport(format, file, encrypted, false, true);
            tests.ForEach(exportService.Export);
            // The file is read back only after FinishExport.
            exportService.FinishExport();

            Assert.Equal(new[] { first, second }, ReadBack(format, file, encrypted));
            Assert.Equal(file, exportService.ExportUploadFileName);
            Assert.Equal(new[] { true, true, false }, tests.Select(t => t.IsExported));
        }

        [Theory]
        [InlineData(FileFormat.Xml, false)]
        [InlineData(FileFormat.Xml, true)]
        [InlineData(FileFormat.HiTrack, true)]
        public void AutomaticExportAppendsEachNewTestToItsFile(FileFormat format, bool encrypted)
        {
            // The file name is given with an .xml extension whatever the format. The check at the
            // end shows that it is changed to match the format and the encryption.
            var automaticExport = new AutomaticExportService(new StaticValueProvider<AutomaticExportService.Data>(new AutomaticExportService.Data()), exportService, Folder)
            {
                ExportFilename = Path.Combine(Folder, "automatic.xml"),
                SelectedExportFormat = format,
                EncryptExportFile = encrypted
            };

            var tests = Tests("P1", EarSide.Left, EarSide.Right);
            // The first call writes P1's left ear on its own.
            automaticExport.Export(tests.Take(1));
            // The second batch adds P1's right ear, P2's left ear and an incomplete test. The
            // incomplete test is not written.
            automaticExport.Export(tests.Skip(1).Concat(Tests("P2", EarSide.Left)).Append(new Test { IsIncomplete = true, PatientRecord = new PatientRecord() }));

            Assert.Equal(Path.Combine(Folder, $"automatic.{FileFormatProvider.GetExtension(format, encrypted)}"), automaticExport.ExportFilename);
            // All three lines are in one file, so the second call added to what the first call
            // wrote.
            Assert.Equal(new[] { "P1", "P1", "P2" }, ReadBack(format, automaticExport.ExportFilename, encrypted).Select(line => line.Split(' ')[0]));
        }
    }
}

/*
 * Collects tests between NewExport and FinishExport in one buffer and writes them in a single
 * pass. NewExport sets the format, file, encryption, append and exclusion options, which Export
 * and FinishExport read, so one instance runs one export at a time. For XML, an appended export
 * reads back the patients already in the file and merges the new tests into them by patient Guid
 * before the file is rewritten. HiTrack lines translate list entries into codes with the fixed
 * HiTrack tables and the configured list items.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FileHelpers;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Export.HiTrack;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Export
{
    /// <summary>
    /// Writes tests to an export file: NewExport starts an export, Export adds a test and
    /// FinishExport writes the file and marks the tests as exported. XML files hold the patients
    /// with their tests (as the XML import reads them); HiTrack files one line per test with the
    /// HiTrack codes of the configured lists. An encrypted file is written through
    /// <see cref="ExportCryptService"/>.
    /// </summary>
    public class ExportService
    {
        /// <summary>
        /// Handle to the protected object.MemberwiseClone, called through reflection to make a
        /// shallow copy of a PatientRecord for the XML file.
        /// </summary>
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod(nameof(MemberwiseClone), BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly ITestListService testListService;
        private readonly ListService<Screener> screeners;
        private readonly ListService<Facility> facilities;
        private readonly ListService<PhysicianDescription> physicians;
        private readonly ListService<InsuranceDescription> insurances;
        private readonly ListService<RaceDescription> races;
        private readonly ListService<NurseryTypeDescription> nurseryTypes;
        /// <summary>
        /// Tests gathered since NewExport; cleared when an export starts and again after it is
        /// written.
        /// </summary>
        private readonly List<Test> tests = new List<Test>();
        private FileFormat format;
        private string fileName;
        private bool encrypt;
        private bool append;
        private bool excludeIncomplete;

        /// <remarks>
        /// Takes what the Bootstrapper registers it with; the patient list service, the upload
        /// provider and the patient detail fields are not used by the export itself.
        /// </remarks>
        public ExportService(ExportSettingsService exportSettingsService, ITestListService testListService, IPatientListService patientListService,
            UploadServiceProvider uploadServiceProvider, ListService<Screener> screeners, ListService<Facility> facilities,
            ListService<PatientDetailField> patientDetailFields, ListService<PhysicianDescription> physicians, ListService<InsuranceDescription> insurances,
            ListService<RaceDescription> races, ListService<NurseryTypeDescription> nurseryTypes)
        {
            ExportSettingsService = exportSettingsService;
            this.testListService = testListService;
            this.screeners = screeners;
            this.facilities = facilities;
            this.physicians = physicians;
            this.insurances = insurances;
            this.races = races;
            this.nurseryTypes = nurseryTypes;
        }

        public ExportSettingsService ExportSettingsService { get; }

        /// <summary>
        /// The file the last finished export wrote, to be offered for upload.
        /// </summary>
        public string ExportUploadFileName { get; private set; }

        /// <param name="append">Add to the file if it exists, instead of replacing it.</param>
        public void NewExport(FileFormat format, string fileName, bool encrypt, bool append, bool excludeIncomplete)
        {
            this.format = format;
            this.fileName = fileName;
            this.encrypt = encrypt;
            this.append = append;
            this.excludeIncomplete = excludeIncomplete;
            // Discards any tests left over from an export that was started but never finished.
            tests.Clear();
        }

        public void Export(Test test)
        {
            // Incomplete tests are dropped only when the export was started with excludeIncomplete
            // set.
            if (!(excludeIncomplete && test.IsIncomplete))
            {
                tests.Add(test);
            }
        }

        public void FinishExport()
        {
            // Every format other than HiTrack is written as XML.
            if (format == FileFormat.HiTrack)
            {
                // FileHelpers renders one HiTrackRecord per buffered test into a single UTF-8
                // string, which Write then writes or appends.
                Write(new FileHelperEngine<HiTrackRecord>(Encoding.UTF8).WriteString(tests.Select(ToHiTrackRecord)));
            }
            else
            {
                WriteXml();
            }

            // Recorded after the file was written, so a write that throws leaves the previous
            // upload file name in place.
            ExportUploadFileName = fileName;
            // Tests not stored yet (Id 0, from a device import) are stored after their export.
            tests.ForEach(test => test.IsExported = true);
            testListService.MarkAsExported(tests.Where(test => test.Id != 0));
            tests.Clear();
        }

        private void WriteXml()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<PatientRecord>));
            // Existing patients are read back only when appending to a file that exists. An
            // encrypted file is decrypted first, and a null result becomes an empty list.
            var patients = !append || !System.IO.File.Exists(fileName) ? new List<PatientRecord>()
                : encrypt ? ExportCryptService.Read(fileName, stream => (List<PatientRecord>)serializer.Deserialize(stream)) ?? new List<PatientRecord>()
                : new XmlSerializer<List<PatientRecord>>(new Utilities.File(fileName, new Utilities.FileAccess())).Restore();
            // Tests are grouped by their PatientRecord object, so the tests of one record form one
            // entry in the file.
            foreach (var group in tests.GroupBy(test => test.PatientRecord))
            {
                // Matching by Guid merges new tests into a patient already in the file; for
                // example, a patient stored with 2 tests who gets 1 more test exported ends up
                // with 3.
                var patient = patients.FirstOrDefault(p => p.Guid == group.Key.Guid);
                if (patient == null)
                {
                    // The shallow copy gets its own fresh Tests list, so adding tests to it leaves
                    // the record's own Tests list untouched.
                    patient = (PatientRecord)CloneMethod.Invoke(group.Key, null);
                    patient.Tests = new List<Test>();
                    patients.Add(patient);
                }

                patient.Tests.AddRange(group);
            }

            using (var stream = new MemoryStream())
            {
                // The whole merged list is serialized to memory and then written out, so an
                // appended XML export rewrites the file rather than adding to its end.
                serializer.Serialize(stream, patients);
                if (encrypt)
                {
                    ExportCryptService.WriteBytes(fileName, stream.ToArray(), format, false);
                }
                else
                {
                    System.IO.File.WriteAllBytes(fileName, stream.ToArray());
                }
            }
        }

        private void Write(string content)
        {
            // HiTrack text passes the append flag to ExportCryptService when encrypting; otherwise
            // append adds to the end of an existing file and no append replaces it.
            if (encrypt)
            {
                ExportCryptService.WriteText(fileName, content, format, Encoding.UTF8, append);
            }
            else if (append)
            {
                System.IO.File.AppendAllText(fileName, content, Encoding.UTF8);
            }
            else
            {
                System.IO.File.WriteAllText(fileName, content, Encoding.UTF8);
            }
        }

        private HiTrackRecord ToHiTrackRecord(Test test)
        {
            var patient = test.PatientRecord;
            var info = patient.AdditionalInformation;
            // Unknown gender, ear side or screening stage become empty strings, and a default
            // birth date becomes null. Screener uses the code of the screener with that Id when it
            // has a non-empty code, and otherwise the raw value stored on the test. Result is
            // taken from the test details that the test list service computes.
            return new HiTrackRecord
            {
                PatientId = patient.PatientId,
                LastName = patient.LastName,
                FirstName = patient.FirstName,
                Gender = patient.Gender == Gender.Male ? "M" : patient.Gender == Gender.Female ? "F" : string.Empty,
                BirthDate = patient.BirthDate == default ? (System.DateTime?)null : patient.BirthDate,
                TimeOfBirth = patient.TimeOfBirth,
                MothersLastName = info.MothersLastName,
                MothersFirstName = info.MothersFirstName,
                BirthFacility = Empty.ToCode(info.BirthFacility, facilities.Items),
                NurseryType = HiTrackNurseryType.NurseryTypes.ToCode(info.NurseryType, nurseryTypes.Items),
                Insurance = HiTrackInsurance.Insurances.ToCode(info.Insurance, insurances.Items),
                Physician = Empty.ToCode(info.PrimaryCareProvider, physicians.Items),
                TrackingId = info.TrackingId,
                HiTrackId = info.RegionalUniqueId,
                Race = HiTrackRace.Races.ToCode(info.Race, races.Items),
                Ethnicity = HiTrackEthnicity.Ethnicities.ToCode(info.Ethnicity),
                ZipPostalCode = info.ZipPostalCode,
                PhoneNumber = info.PhoneNumber,
                TestDate = test.Date,
                Ear = test.Side == EarSide.Left ? "L" : test.Side == EarSide.Right ? "R" : string.Empty,
                Method = $"{test.Method}",
                ScreeningStage = test.ScreeningStage == ScreeningStage.Inpatient ? "I" : test.ScreeningStage == ScreeningStage.Outpatient ? "O" : string.Empty,
                Screener = screeners.Items.FirstOrDefault(s => s.Id == test.Screener && !string.IsNullOrEmpty(s.Code))?.Code ?? test.Screener,
                Facility = Empty.ToCode(test.Facility, facilities.Items),
                DeviceSerialNumber = test.DeviceSerialNumber,
                Result = testListService.GetTestDetails(test).Result
            };
        }

        /// <summary>
        /// Passed to ToCode as the table for birth facility, physician and facility, the lookups
        /// that have no HiTrack table of their own.
        /// </summary>
        private static readonly Dictionary<string, string> Empty = new Dictionary<string, string>();
    }
}

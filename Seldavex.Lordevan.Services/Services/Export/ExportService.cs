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
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod(nameof(MemberwiseClone), BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly ITestListService testListService;
        private readonly ListService<Screener> screeners;
        private readonly ListService<Facility> facilities;
        private readonly ListService<PatientDetailField> patientDetailFields;
        private readonly ListService<PhysicianDescription> physicians;
        private readonly ListService<InsuranceDescription> insurances;
        private readonly ListService<RaceDescription> races;
        private readonly ListService<NurseryTypeDescription> nurseryTypes;
        private readonly List<Test> tests = new List<Test>();
        private FileFormat format;
        private string fileName;
        private bool encrypt;
        private bool append;
        private bool excludeIncomplete;

        public ExportService(ExportSettingsService exportSettingsService, ITestListService testListService, IPatientListService patientListService,
            UploadServiceProvider uploadServiceProvider, ListService<Screener> screeners, ListService<Facility> facilities,
            ListService<PatientDetailField> patientDetailFields, ListService<PhysicianDescription> physicians, ListService<InsuranceDescription> insurances,
            ListService<RaceDescription> races, ListService<NurseryTypeDescription> nurseryTypes)
        {
            ExportSettingsService = exportSettingsService;
            this.testListService = testListService;
            this.screeners = screeners;
            this.facilities = facilities;
            this.patientDetailFields = patientDetailFields;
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
            tests.Clear();
        }

        public void Export(Test test)
        {
            if (!(excludeIncomplete && test.IsIncomplete))
            {
                tests.Add(test);
            }
        }

        public void FinishExport()
        {
            if (format == FileFormat.HiTrack)
            {
                Write(new FileHelperEngine<HiTrackRecord>(Encoding.UTF8).WriteString(tests.Select(ToHiTrackRecord)), append);
            }
            else
            {
                WriteXml();
            }

            ExportUploadFileName = fileName;
            tests.ForEach(test => test.IsExported = true);
            testListService.SetExported(tests);
            tests.Clear();
        }

        private void WriteXml()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<PatientRecord>));
            var patients = !append || !System.IO.File.Exists(fileName) ? new List<PatientRecord>()
                : encrypt ? ExportCryptService.Read(fileName, stream => (List<PatientRecord>)serializer.Deserialize(stream)) ?? new List<PatientRecord>()
                : (List<PatientRecord>)serializer.Deserialize(new StringReader(System.IO.File.ReadAllText(fileName)));
            foreach (var group in tests.GroupBy(test => test.PatientRecord))
            {
                var patient = patients.FirstOrDefault(p => p.Guid == group.Key.Guid);
                if (patient == null)
                {
                    patient = (PatientRecord)CloneMethod.Invoke(group.Key, null);
                    patient.Tests = new List<Test>();
                    patients.Add(patient);
                }

                patient.Tests.AddRange(group);
            }

            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, patients);
                Write(writer.ToString(), false);
            }
        }

        private void Write(string content, bool appendContent)
        {
            if (encrypt)
            {
                ExportCryptService.WriteText(fileName, content, format, Encoding.UTF8, appendContent);
            }
            else if (appendContent)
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
                Result = testListService.GetDetails(test).Result,
                ScreeningStage = test.ScreeningStage == ScreeningStage.Inpatient ? "I" : test.ScreeningStage == ScreeningStage.Outpatient ? "O" : string.Empty,
                Screener = screeners.Items.FirstOrDefault(s => s.Id == test.Screener && !string.IsNullOrEmpty(s.Code))?.Code ?? test.Screener,
                Facility = Empty.ToCode(test.Facility, facilities.Items),
                DeviceSerialNumber = test.DeviceSerialNumber
            };
        }

        private static readonly Dictionary<string, string> Empty = new Dictionary<string, string>();
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using IA.Atlas.Adapter;
using IA.Atlas.Interface;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Atlas
{
    public interface IPatientRepository
    {
        /// <summary>
        /// Every patient, without tests.
        /// </summary>
        List<PatientRecord> ReadAll();

        /// <summary>
        /// The patient without tests, or null when there is none with the id.
        /// </summary>
        PatientRecord Read(int id);

        /// <summary>
        /// Stores a new patient (without its tests) and sets its Id.
        /// </summary>
        void Create(PatientRecord patientRecord);

        void Update(PatientRecord patientRecord);

        /// <summary>
        /// Deletes the patient with its tests.
        /// </summary>
        void Delete(int id);
    }

    /// <summary>
    /// Patients as patients of the host database platform, the whole record kept as XML.
    /// </summary>
    public class PatientRepository : IPatientRepository
    {
        private static readonly XmlSerializer Serializer = CreateSerializer();

        private readonly IAtlasAdapter adapter;

        public PatientRepository(IAtlasAdapter adapter)
        {
            this.adapter = adapter;
        }

        public List<PatientRecord> ReadAll()
        {
            return adapter.GetPatients().Select(ToPatientRecord).ToList();
        }

        public PatientRecord Read(int id)
        {
            var patient = adapter.GetPatient(id);
            return patient == null ? null : ToPatientRecord(patient);
        }

        public void Create(PatientRecord patientRecord)
        {
            patientRecord.Id = adapter.AddPatient(ToAtlasPatient(patientRecord));
        }

        public void Update(PatientRecord patientRecord)
        {
            adapter.UpdatePatient(ToAtlasPatient(patientRecord));
        }

        public void Delete(int id)
        {
            adapter.DeletePatient(id);
        }

        /// <summary>
        /// Tests are kept as sessions, so the patient's XML leaves them out.
        /// </summary>
        private static XmlSerializer CreateSerializer()
        {
            var overrides = new XmlAttributeOverrides();
            overrides.Add(typeof(PatientRecord), nameof(PatientRecord.Tests), new XmlAttributes { XmlIgnore = true });
            return new XmlSerializer(typeof(PatientRecord), overrides);
        }

        private static AtlasPatient ToAtlasPatient(PatientRecord patientRecord)
        {
            return new AtlasPatient
            {
                Id = patientRecord.Id,
                Data = XmlText.Serialize(Serializer, patientRecord)
            };
        }

        private static PatientRecord ToPatientRecord(AtlasPatient patient)
        {
            var patientRecord = XmlText.Deserialize<PatientRecord>(Serializer, patient.Data);
            patientRecord.Id = patient.Id;
            return patientRecord;
        }
    }
}

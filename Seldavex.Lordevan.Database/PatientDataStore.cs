using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Database
{
    /// <summary>
    /// The patients and tests of the earlier local installation, read from its database: the
    /// tables Patients (Id, Data) and Tests (Id, PatientId, Data), each Data being the record as
    /// XML (a patient without its tests).
    /// </summary>
    public class PatientDataStore
    {
        private static readonly XmlSerializer PatientSerializer = new XmlSerializer(typeof(PatientRecord));
        private static readonly XmlSerializer TestSerializer = new XmlSerializer(typeof(Test));

        private readonly ContextFactory contextFactory;

        public PatientDataStore(ContextFactory contextFactory)
        {
            this.contextFactory = contextFactory;
        }

        /// <summary>
        /// The stored patients, without tests, as Initialize read them.
        /// </summary>
        public List<IPatientOverview> PatientOverviews { get; private set; } = new List<IPatientOverview>();

        public Task Initialize(IProgress<string> progress)
        {
            return Task.Run(() =>
            {
                progress.Report("Reading patients");
                PatientOverviews = Query<PatientRecord>(PatientSerializer, "SELECT Id, Data FROM Patients", null, (p, id) => p.Id = id)
                    .ToList<IPatientOverview>();
            });
        }

        /// <summary>
        /// The patient with its tests, or null when there is none with the id.
        /// </summary>
        public PatientRecord Read(int id)
        {
            var patientRecord = Query<PatientRecord>(PatientSerializer, "SELECT Id, Data FROM Patients WHERE Id = @id", id, (p, key) => p.Id = key)
                .FirstOrDefault();
            if (patientRecord != null)
            {
                patientRecord.Tests = Query<Test>(TestSerializer, "SELECT Id, Data FROM Tests WHERE PatientId = @id ORDER BY Id", id, (t, key) => t.Id = key);
                patientRecord.Tests.ForEach(t => t.PatientRecord = patientRecord);
            }

            return patientRecord;
        }

        private List<T> Query<T>(XmlSerializer serializer, string sql, int? id, Action<T, int> setId)
        {
            var records = new List<T>();
            using (var connection = contextFactory.Create())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (id != null)
                {
                    command.Parameters.AddWithValue("@id", id);
                }

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var record = (T)serializer.Deserialize(new StringReader(reader.GetString(1)));
                        setId(record, reader.GetInt32(0));
                        records.Add(record);
                    }
                }
            }

            return records;
        }
    }
}

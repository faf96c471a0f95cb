using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// The patients of the import file read last, listed like the stored ones. They are numbered
    /// from 1 in file order, which is their order by update date.
    /// </summary>
    public class ImportFilePatientDataStore : IPatientQuery
    {
        private readonly List<IImportFileReader> readers;
        private List<PatientRecord> patients = new List<PatientRecord>();

        public ImportFilePatientDataStore(IEnumerable<IImportFileReader> readers)
        {
            this.readers = readers.ToList();
        }

        /// <exception cref="System.Exception">The file cannot be read in this format.</exception>
        public void Read(FileFormat format, string fileName)
        {
            patients = readers.First(reader => reader.Format == format).Read(fileName).ToList();
            for (var i = 0; i < patients.Count; i++)
            {
                patients[i].Id = i + 1;
            }
        }

        public void Clear() => patients = new List<PatientRecord>();

        public List<IPatientOverview> Query(SortProperty sortProperty, int skip, int take)
        {
            IEnumerable<PatientRecord> sorted = patients;
            switch (sortProperty)
            {
                case SortProperty.FirstName:
                    sorted = patients.OrderBy(p => p.FirstName).ThenBy(p => p.LastName);
                    break;
                case SortProperty.PatientId:
                    sorted = patients.OrderBy(p => p.PatientId);
                    break;
                case SortProperty.BirthDate:
                    sorted = patients.OrderByDescending(p => p.BirthDate);
                    break;
            }

            return sorted.Skip(skip).Take(take).ToList<IPatientOverview>();
        }
    }
}

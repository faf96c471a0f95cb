using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// Reads the patients, with their tests, of an XML file as the XML export writes it.
    /// </summary>
    public class XmlImportFileReader : IImportFileReader
    {
        public FileFormat Format => FileFormat.Xml;

        public IList<PatientRecord> Read(string fileName)
        {
            var patients = new XmlSerializer<List<PatientRecord>>(new File(fileName, new FileAccess())).Restore();
            patients.ForEach(patient => patient.Tests.ForEach(test => test.PatientRecord = patient));
            return patients;
        }
    }
}

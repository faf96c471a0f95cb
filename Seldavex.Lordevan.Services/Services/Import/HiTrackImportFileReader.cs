/*
 * Turns each line of a HiTrack file into a PatientRecord through the injected FileHelpers engine.
 */
using System.Collections.Generic;
using System.Linq;
using FileHelpers;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// Reads the patients of a HiTrack file, one per line.
    /// </summary>
    public class HiTrackImportFileReader : IImportFileReader
    {
        private readonly FileHelperAsyncEngine<HiTrackImportFilePatient> engine;

        public HiTrackImportFileReader(FileHelperAsyncEngine<HiTrackImportFilePatient> engine)
        {
            this.engine = engine;
        }

        public FileFormat Format => FileFormat.HiTrack;

        public IList<PatientRecord> Read(string fileName)
        {
            using (engine.BeginReadFile(fileName))
            {
                // ToList runs inside the using block, so every record is read before the file is
                // closed on disposal.
                return engine.Select(patient => patient.ToPatientRecord()).ToList();
            }
        }
    }
}

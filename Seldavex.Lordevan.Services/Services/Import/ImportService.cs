using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// Imports patients from a file: reads the file into a patient list to choose from, then stores
    /// the chosen ones, merging each into a stored patient with its patient ID.
    /// </summary>
    public class ImportService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImportService));
        private readonly IPatientDataStore patientDataStore;
        private readonly ImportFilePatientDataStore importFilePatientDataStore;

        public ImportService(IPatientDataStore patientDataStore, ImportFilePatientDataStore importFilePatientDataStore)
        {
            this.patientDataStore = patientDataStore;
            this.importFilePatientDataStore = importFilePatientDataStore;
            PatientListService = new PatientListService(importFilePatientDataStore, new PatientFiltering());
        }

        /// <summary>
        /// The patients of the file read last.
        /// </summary>
        public PatientListService PatientListService { get; }

        /// <summary>
        /// False, with the list emptied, when the file cannot be read in the format.
        /// </summary>
        /// <param name="progress">Told the number of patients read.</param>
        public async Task<bool> ReadFileAsync(FileFormat format, string fileName, IProgress<int> progress)
        {
            var success = await Task.Run(() =>
            {
                try
                {
                    importFilePatientDataStore.Read(format, fileName);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error($"Cannot read {fileName} as {format}", e);
                    importFilePatientDataStore.Clear();
                    return false;
                }
            });
            await PatientListService.RefreshAsync();
            progress?.Report(PatientListService.PatientOverviews.Count);
            return success;
        }

        /// <summary>
        /// Stores the selected patients in list order until the conflict callback answers Cancel.
        /// </summary>
        public async Task<ImportSummary> ImportSelectedAsync(Func<IPatientOverview, List<MergedData>, Task<MergeConflictResolutionData>> mergeConflictCallback, MergeStrategy strategy)
        {
            var summary = new ImportSummary();
            foreach (var record in PatientListService.PatientOverviews.Where(overview => overview.IsSelected).Cast<PatientRecord>().ToList())
            {
                var result = await patientDataStore.ImportAsync(record, mergedData => mergeConflictCallback(record, mergedData), strategy);
                if (result == null)
                {
                    break;
                }

                summary.Results.Add(result);
            }

            return summary;
        }

        public void Reset()
        {
            importFilePatientDataStore.Clear();
            PatientListService.PatientOverviews.Clear();
        }
    }

    public class ImportSummary
    {
        public List<ImportResult> Results { get; } = new List<ImportResult>();

        /// <summary>
        /// One line per outcome that occurred, e.g. "New patients: 2".
        /// </summary>
        public string ToReadableSummary()
        {
            var lines = new StringBuilder();
            void Line(string format, PatientImportStatus status)
            {
                var count = Results.Count(result => result.Status == status);
                if (count > 0)
                {
                    lines.AppendLine(string.Format(format, count));
                }
            }

            Line(Strings.TransferTestsToPC_Result_NoOfAddedPatients, PatientImportStatus.New);
            Line(Strings.TransferTestsToPC_Result_NoOfUpdatedPatients, PatientImportStatus.Updated);
            Line(Strings.TransferTestsToPC_Result_NoOfMergedPatients, PatientImportStatus.Merged);
            Line(Strings.TransferTestsToPC_Result_NoOfSkippedPatients, PatientImportStatus.Skipped);
            if (Results.Any(result => result.Status == PatientImportStatus.Error))
            {
                lines.AppendLine(Strings.TransferTestsToPC_Result_Error);
            }

            return lines.ToString().TrimEnd();
        }
    }
}

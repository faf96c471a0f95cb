using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.Patients.Import
{
    /// <summary>
    /// What became of one imported patient. A result with Status Valid stands for no patient, e.g.
    /// the unassigned tests of a device import.
    /// </summary>
    public class ImportResult
    {
        public PatientImportStatus Status { get; set; }

        public IPatientOverview NewPatientOverview { get; set; }

        public IPatientOverview ExistingPatientOverview { get; set; }

        public MergedProperties MergedProperties { get; set; }

        public int TestImportCount { get; set; }

        public int UnassignedTestImportCount { get; set; }

        public bool DidExportFail { get; set; }

        public string ErrorMessage { get; set; }

        public string DeviceName { get; set; }

        public string DeviceSerial { get; set; }

        public string DeviceFirmware { get; set; }
    }

    public class ImportProgressReport
    {
        public string CurrentPatientId { get; set; }

        public int PercentComplete { get; set; }
    }

    public static class PatientImport
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PatientImport));

        /// <summary>
        /// Stores an incoming patient with its tests: as a new patient when no stored one has its
        /// patient ID, else merged into the stored one. A merge that leaves a conflict, or a choice
        /// among several stored patients, is settled by resolveConflict. Returns null when that
        /// answers Cancel. exportTests, if given, gets the tests (each with its patient) before they
        /// are stored; when it fails, DidExportFail is set and the tests are stored all the same.
        /// </summary>
        public static async Task<ImportResult> ImportAsync(this IPatientDataStore patientDataStore, PatientRecord record,
            Func<List<MergedData>, Task<MergeConflictResolutionData>> resolveConflict, MergeStrategy strategy, Action<IList<Test>> exportTests = null)
        {
            var result = new ImportResult { NewPatientOverview = record };
            try
            {
                var mergedData = patientDataStore.Query(record.PatientId)
                    .Select(existing => new MergedData { ExistingPatientOverview = existing, MergedProperties = record.AutoMerge(existing, strategy) })
                    .ToList();
                var resolution = new MergeConflictResolutionData { Resolution = ConflictResolution.Merge, MergedData = mergedData.FirstOrDefault() };
                result.Status = PatientImportStatus.Updated;
                if (mergedData.Count > 1 || mergedData.Count == 1 && mergedData[0].MergedProperties.AreAnyUnresolved())
                {
                    resolution = await resolveConflict(mergedData);
                    result.Status = PatientImportStatus.Merged;
                }

                if (resolution.Resolution == ConflictResolution.Cancel)
                {
                    return null;
                }

                if (resolution.Resolution == ConflictResolution.Skip)
                {
                    result.Status = PatientImportStatus.Skipped;
                    return result;
                }

                record.IsJustTransferred = true;
                var mergeInto = resolution.Resolution == ConflictResolution.KeepBoth ? null : resolution.MergedData;
                result.MergedProperties = mergeInto?.MergedProperties;
                result.ExistingPatientOverview = mergeInto?.ExistingPatientOverview;
                if (result.ExistingPatientOverview == null)
                {
                    record.PatientId = result.MergedProperties?.TargetPatientId ?? record.PatientId;
                    Export(record, record, exportTests, result);
                    patientDataStore.Create(record, true);
                    result.Status = PatientImportStatus.New;
                    result.TestImportCount = record.Tests.Count;
                    return result;
                }

                var merged = record.Merge(patientDataStore.Read(result.ExistingPatientOverview.Id), result.MergedProperties);
                merged.IsJustTransferred = true;
                patientDataStore.Update(merged, true);
                Export(record, merged, exportTests, result);
                result.TestImportCount = patientDataStore.AppendTests(merged.Id, record.Tests, true, true);
            }
            catch (Exception e)
            {
                Log.Error(e);
                result.Status = PatientImportStatus.Error;
                result.ErrorMessage = e.Message;
            }

            return result;
        }

        private static void Export(PatientRecord record, PatientRecord patient, Action<IList<Test>> exportTests, ImportResult result)
        {
            record.Tests.ForEach(test => test.PatientRecord = patient);
            try
            {
                if (record.Tests.Any())
                {
                    exportTests?.Invoke(record.Tests);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                result.DidExportFail = true;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Unassigned;

namespace Seldavex.Lordevan.Services.Patients.Import
{
    /// <summary>
    /// Transfers the patients and tests awaiting import from the connected device: each patient
    /// is stored or merged into the stored one with its patient ID, its tests are exported
    /// automatically (before they are stored, so they are stored as exported), and the tests without a patient go to the unassigned tests. What was
    /// stored is then marked as transferred on the device.
    /// </summary>
    public class ImportService
    {
        private readonly IDeviceService deviceService;
        private readonly IPatientDataStore patientDataStore;
        private readonly IUnassignedTestsDataStore unassignedTestsDataStore;
        private readonly IAutomaticExportService automaticExportService;

        public ImportService(IDeviceService deviceService, IPatientDataStore patientDataStore, IUnassignedTestsDataStore unassignedTestsDataStore, IAutomaticExportService automaticExportService)
        {
            this.deviceService = deviceService;
            this.patientDataStore = patientDataStore;
            this.unassignedTestsDataStore = unassignedTestsDataStore;
            this.automaticExportService = automaticExportService;
        }

        /// <summary>
        /// A patient with a reason not screened but without its screener or facility is handed to
        /// missingDataCallback first: SaveTest completes it, SkipTest drops the reason. Either
        /// callback answering Cancel ends the import; what was stored so far stays.
        /// </summary>
        public async Task<IList<ImportResult>> ImportAsync(IProgress<ImportProgressReport> progress,
            Func<PatientRecord, List<MergedData>, Task<MergeConflictResolutionData>> mergeConflictCallback,
            Func<PatientRecord, Task<MissingDataResolutionData>> missingDataCallback)
        {
            var patients = await deviceService.DownloadPatientsAsync(true);
            var unassignedTests = await deviceService.DownloadUnassignedTestsAsync(true);
            var results = new List<ImportResult>();
            foreach (var patient in patients)
            {
                progress?.Report(new ImportProgressReport { CurrentPatientId = patient.PatientId, PercentComplete = 100 * results.Count / patients.Count });
                var info = patient.AdditionalInformation;
                if (info.ReasonNotScreened != ReasonNotScreened.NotSet && (string.IsNullOrEmpty(info.ReasonNotScreenedScreener) || string.IsNullOrEmpty(info.ReasonNotScreenedFacility)))
                {
                    var missingData = await missingDataCallback(patient);
                    if (missingData.Resolution == ConflictResolution.Cancel)
                    {
                        break;
                    }

                    info.ReasonNotScreenedScreener = missingData.Resolution == ConflictResolution.SaveTest ? missingData.Screener : null;
                    info.ReasonNotScreenedFacility = missingData.Resolution == ConflictResolution.SaveTest ? missingData.Facility : null;
                    if (missingData.Resolution == ConflictResolution.SkipTest)
                    {
                        info.ReasonNotScreened = ReasonNotScreened.NotSet;
                        info.IsAbrNotScreened = info.IsDpoaeNotScreened = info.IsTeoaeNotScreened = false;
                    }
                }

                var result = await patientDataStore.ImportAsync(patient, mergedData => mergeConflictCallback(patient, mergedData), MergeStrategy.ExistingPatientWins, automaticExportService.Export);
                if (result == null)
                {
                    break;
                }

                results.Add(result);
            }

            if (unassignedTests.Any())
            {
                unassignedTestsDataStore.Add(unassignedTests);
                results.Add(new ImportResult { Status = PatientImportStatus.Valid, UnassignedTestImportCount = unassignedTests.Count });
            }

            results.ForEach(result =>
            {
                result.DeviceName = deviceService.Name;
                result.DeviceSerial = deviceService.SerialNumber;
                result.DeviceFirmware = deviceService.FirmwareVersion;
            });
            var stored = results.Where(result => result.NewPatientOverview != null && result.Status != PatientImportStatus.Skipped && result.Status != PatientImportStatus.Error);
            await deviceService.MarkAsTransferredAsync(stored.Select(result => (PatientRecord)result.NewPatientOverview).ToList(), unassignedTests);
            return results;
        }
    }
}

/*
 * Moves every patient record, together with its tests, from the old patient data store into the
 * new one, and can later delete the old database file. MigrateAsync walks the old store's patient
 * overviews one at a time. It looks each patient up in the new store, first by Guid and then by
 * patient id, and either creates a new patient or merges into the single match it finds. The
 * private async helpers wrap the store's blocking calls in Task.Run. Records that fail are logged
 * and skipped, while any exception stops the whole run with a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Services.Patients.Import;
using log4net;
using Microsoft.VisualBasic.FileIO;
using IA.Atlas.Adapter;

namespace MigrationTool.Services
{
    internal class PatientsAndTestsMigrationService : IMigrationService, IInitializable
    {
        private readonly UserChoice userChoice;
        /// <summary>
        /// Reads come only from oldPatientDataStore and writes go only to newPatientDataStore;
        /// atlasAdapter is used only to clear its cache during the loop.
        /// </summary>
        private readonly Seldavex.Lordevan.Database.PatientDataStore oldPatientDataStore;
        private readonly Seldavex.Lordevan.Atlas.PatientDataStore newPatientDataStore;
        private readonly IAtlasAdapter atlasAdapter;
        private readonly IPathService pathService;

        private static readonly ILog Log = LogManager.GetLogger(typeof(PatientsAndTestsMigrationService));

        public PatientsAndTestsMigrationService(
            UserChoice userChoice,
            Seldavex.Lordevan.Database.PatientDataStore oldPatientDataStore,
            Seldavex.Lordevan.Atlas.PatientDataStore newPatientDataStore,
            IAtlasAdapter atlasAdapter,
            IPathService pathService)
        {
            this.userChoice = userChoice;
            this.oldPatientDataStore = oldPatientDataStore;
            this.newPatientDataStore = newPatientDataStore;
            this.atlasAdapter = atlasAdapter;
            this.pathService = pathService;
        }

        public Task Initialize(System.IProgress<string> progress)
        {
            progress.Report("Loading configuration");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null when the step is skipped, the database file is missing, or the loop
        /// finishes. It returns a message when the run is cancelled or an exception escapes.
        /// </summary>
        public async Task<string> MigrateAsync(MultiProgress progress, CancellationToken cancelToken)
        {
            if (!userChoice.IsPatientAndTestSelected || !userChoice.IsPatientAndTestEnabled)
            {
                return null;
            }

            Log.Info("Migration patient and tests starts.");
            Log.Info("Source:");
            Log.Info("    Patients and tests: " + pathService.DatabasePath);

            progress.ReportMainProgress("Migrating patients and tests...");


            if (File.Exists(pathService.DatabasePath))
            {
                try
                {
                    progress.ReportSubProgress("Initializing...");

                    // The old store must be initialized before PatientOverviews or Read are used.
                    // The new Progress instance only gives Initialize somewhere to report; nothing
                    // listens to it.
                    await oldPatientDataStore.Initialize(new System.Progress<string>());

                    var counter = 0;
                    // The count is taken once before the loop. With zero patients the loop body
                    // never runs, so the division below never sees a zero divisor.
                    var patientOverviewsCount = oldPatientDataStore.PatientOverviews.Count;
                    // migrating
                    foreach (var patientOverview in oldPatientDataStore.PatientOverviews)
                    {
                        // Cancellation is checked before each patient, so patients already written
                        // to the new store stay there.
                        if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";

                        progress.ReportSubProgress($"{counter}/{patientOverviewsCount}");
                        // Integer percentage: with 40 patients and a counter of 10 this gives 25.
                        // The counter advances only after a successful import, because failed
                        // records skip the increment through continue, so failures keep this value
                        // and the "n/total" text from reaching the total.
                        progress.SubProgressValue = 100 * counter / patientOverviewsCount;

                        // The adapter cache is cleared when the counter is a multiple of 10,
                        // including 0 before the first patient. Because failures do not advance
                        // the counter, each failure at such a value clears the cache again.
                        if (counter % 10 == 0)
                        {
                            atlasAdapter.ClearCache();
                        }

                        var patientRecord = oldPatientDataStore.Read(patientOverview.Id);

                        // Gives the list of matches in the new store, which decides the branch
                        // below.
                        var existingPatientOverviews = await FindExistingPatientOverviewAsync(patientRecord);

                        ImportResult importResult;

                        // No match creates the patient; exactly one match merges into it; two or
                        // more matches are treated as ambiguous, so the patient is created as a
                        // separate record.
                        if (existingPatientOverviews == null || existingPatientOverviews.Count == 0)
                        {
                            importResult = await SaveAsNew(patientRecord, patientRecord.PatientId);

                            if (importResult.Status == PatientImportStatus.Error)
                            {
                                Log.Error("    Error, Patient pid - " + patientRecord.PatientId + " failed to migrate. Error message: " + importResult.ErrorMessage);
                                continue;
                            }

                            Log.Info("    " + importResult.Status.ToString() + ", Patient pid - " + patientRecord.PatientId);
                        }
                        else if (existingPatientOverviews.Count == 1)
                        {
                            Log.Warn("    Conflict with existing patient. AutoResolveConflicts started.");

                            importResult = await AutoResolveConflicts(patientRecord,
                                existingPatientOverviews.FirstOrDefault());

                            if (importResult.Status == PatientImportStatus.Error)
                            {
                                Log.Error("    Error, Patient pid - " + patientRecord.PatientId + " failed to migrate. Error message: " + importResult.ErrorMessage);
                                continue;
                            }

                            Log.Info("    Conflict resolved without errors.");
                            Log.Info("    " + importResult.Status.ToString() + ", Patient pid - " + patientRecord.PatientId);
                        }
                        else
                        {
                            Log.Warn("    Conflict with multiple existing patients. Patient will be created as a new.");

                            importResult = await SaveAsNew(patientRecord, patientRecord.PatientId);

                            if (importResult.Status == PatientImportStatus.Error)
                            {
                                Log.Error("    Error, Patient pid - " + patientRecord.PatientId + " failed to migrate. Error message: " + importResult.ErrorMessage);
                                continue;
                            }

                            Log.Info("    Conflict resolved without errors. Patient created as a new.");
                            Log.Info("    " + importResult.Status.ToString() + ", Patient pid - " + patientRecord.PatientId);
                        }

                        ++counter;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("    Patient and tests migration service failed. Exception: " + ex.Message, ex);
                    // Any exception, from initialization, reading or writing, ends the loop for
                    // all remaining patients, while earlier imports are kept.
                    return "Error while migrating patients and tests.";
                }
            }
            else
            {
                progress.ReportMainProgress("Patients and Tests file not found.");
                Log.Error("Patients and Tests file does not exist.");
            }

            // This is also logged when the database file was missing, since that branch does not
            // return early.
            Log.Info("    Migration patients finished successfully.");
            progress.ReportMainProgress("");
            return null;
        }

        /// <summary>
        /// ReadAsync, UpdateAsync, CreateAsync and AppendTestsAsync move the blocking calls on
        /// newPatientDataStore onto a pool thread so that the awaiting loop does not block.
        /// </summary>
        private async Task<PatientRecord> ReadAsync(int id)
        {
            return await Task.Run(() => newPatientDataStore.Read(id));
        }

        private async Task UpdateAsync(PatientRecord patientRecord)
        {
            await Task.Run(() => newPatientDataStore.Update(patientRecord, true));
        }

        /// <summary>
        /// The target is read fresh from the new store and merged with the incoming record
        /// according to mergedProperties. The merged record is flagged as just transferred and
        /// updated first. Then each incoming test is pointed at the merged record before the tests
        /// are appended under its id, and the count AppendTests returns becomes the result.
        /// </summary>
        private async Task<int> MergeAsync(PatientRecord patientRecord, MergedProperties mergedProperties, int targetId)
        {
            var existingPatient = await ReadAsync(targetId);

            var mergedPatient = patientRecord.Merge(existingPatient, mergedProperties);

            mergedPatient.IsJustTransferred = true;

            await UpdateAsync(mergedPatient);

            foreach (var newPatientTest in patientRecord.Tests)
            {
                newPatientTest.PatientRecord = mergedPatient;
            }

            return await AppendTestsAsync(mergedPatient.Id, patientRecord.Tests);
        }

        private async Task<int> AppendTestsAsync(int patientId, IList<Test> tests)
        {
            return await Task.Run(() => newPatientDataStore.AppendTests(patientId, tests, true, true));
        }

        /// <summary>
        /// AutoMerge decides each property with ExistingPatientWins. The five identity properties
        /// checked below that are still Unknown are then set to Existing, so the existing patient's
        /// value is kept whenever the automatic merge could not decide.
        /// </summary>
        private async Task<ImportResult> AutoResolveConflicts(PatientRecord patientRecord,
            IPatientOverview existingOverview)
        {
            // merging with existing
            var mergedProperties = patientRecord.AutoMerge(existingOverview, MergeStrategy.ExistingPatientWins);

            // Check if any auto-merged properties still haven't been resolved.
            if (mergedProperties.AreAnyUnresolved())
            {
                // Use merge defaults if some unresolved.
                if (mergedProperties.BirthDate == MergeSource.Unknown)
                {
                    mergedProperties.BirthDate = MergeSource.Existing;
                }

                if (mergedProperties.TimeOfBirth == MergeSource.Unknown)
                {
                    mergedProperties.TimeOfBirth = MergeSource.Existing;
                }

                if (mergedProperties.FirstName == MergeSource.Unknown)
                {
                    mergedProperties.FirstName = MergeSource.Existing;
                }

                if (mergedProperties.LastName == MergeSource.Unknown)
                {
                    mergedProperties.LastName = MergeSource.Existing;
                }

                if (mergedProperties.Gender == MergeSource.Unknown)
                {
                    mergedProperties.Gender = MergeSource.Existing;
                }
            }

            // MergeAsync runs while this result is being built, so its writes happen before the
            // result exists, and an exception from it propagates to the caller instead of
            // producing an Error status.
            return new ImportResult
            {
                NewPatientOverview = patientRecord,
                MergedProperties = mergedProperties,
                TestImportCount = await MergeAsync(patientRecord, mergedProperties, existingOverview.Id),
                Status = PatientImportStatus.Updated,
                ExistingPatientOverview = existingOverview
            };
        }

        /// <summary>
        /// The record is flagged as just transferred before it is created. Every identity property
        /// is marked New, because nothing is merged. The result counts all of the record's tests as
        /// imported, and MigrateAsync passes the record's own patient id as originalPatientId.
        /// </summary>
        private async Task<ImportResult> SaveAsNew(PatientRecord patientRecord, string originalPatientId)
        {
            patientRecord.IsJustTransferred = true;

            await CreateAsync(patientRecord);

            var mergedProperties = new MergedProperties
            {
                LastName = MergeSource.New,
                FirstName = MergeSource.New,
                Gender = MergeSource.New,
                BirthDate = MergeSource.New,
                TimeOfBirth = MergeSource.New,
                TargetPatientId = patientRecord.PatientId,
                OriginalPatientId = originalPatientId
            };

            return new ImportResult
            {
                NewPatientOverview = patientRecord,
                Status = PatientImportStatus.New,
                MergedProperties = mergedProperties,
                TestImportCount = patientRecord.Tests.Count
            };
        }

        private async Task CreateAsync(PatientRecord patientRecord)
        {
            await Task.Run(() => newPatientDataStore.Create(patientRecord, true));
        }

        /// <summary>
        /// The Guid query runs first; the patient id query runs only when the Guid query finds
        /// nothing, so a Guid match takes precedence even if other patients share the patient id.
        /// </summary>
        private async Task<List<IPatientOverview>> FindExistingPatientOverviewAsync(PatientRecord patientRecord)
        {
            return await Task.Run(() =>
            {
                var results = newPatientDataStore.Query(patientRecord.Guid);

                if (!results.Any())
                {
                    results = newPatientDataStore.Query(patientRecord.PatientId);
                }

                return results;
            });
        }


        /// <summary>
        /// Uses the same gate as MigrateAsync. If the old database file exists it goes to the
        /// recycle bin; otherwise nothing happens.
        /// </summary>
        public Task Clear()
        {
            if (!userChoice.IsPatientAndTestSelected || !userChoice.IsPatientAndTestEnabled)
            {
                return Task.CompletedTask;
            }

            if (File.Exists(pathService.DatabasePath))
            {
                FileSystem.DeleteFile(pathService.DatabasePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }

            return Task.CompletedTask;
        }
    }
}

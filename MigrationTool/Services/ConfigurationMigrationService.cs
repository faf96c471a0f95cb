/*
 * Copies three configuration lists (screeners, facilities and risk factors) from files at the path
 * service's locations into their counterparts, and can later delete those source files.
 * MigrateAsync runs on a pool thread and handles the lists in a fixed order. For each list it
 * checks that the file exists, restores the list from the hearSim-named member and writes it to
 * the matching otoAccess-named member. The user's choice gates both MigrateAsync and Clear, so
 * when configuration is unselected or disabled neither does anything. A null result means there is
 * nothing to report, and a string is a message for the user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Utilities;
using log4net;
using Microsoft.VisualBasic.FileIO;
using File = System.IO.File;

namespace MigrationTool.Services
{
    internal class ConfigurationMigrationService : IMigrationService, IInitializable
    {
        private readonly UserChoice userChoice;
        /// <summary>
        /// Each hearSim-named member is only read, through Restore, and each otoAccess-named member
        /// is only written, so the pairs must describe the same element type.
        /// </summary>
        private readonly Encryptor<List<Screener>> hearSimScreeners;
        private readonly ListService<Screener> otoAccessScreeners;
        private readonly XmlSerializer<List<Facility>> hearSimFacilities;
        private readonly ListService<Facility> otoAccessFacilities;
        private readonly XmlSerializer<List<RiskFactorDescription>> hearSimRiskFactors;
        private readonly IPersistent<List<RiskFactorDescription>> otoAccessRiskFactors;
        private readonly IPathService pathService;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigurationMigrationService));

        public ConfigurationMigrationService(
            UserChoice userChoice,
            Encryptor<List<Screener>> hearSimScreeners,
            ListService<Screener> otoAccessScreeners,
            XmlSerializer<List<Facility>> hearSimFacilities,
            ListService<Facility> otoAccessFacilities,
            XmlSerializer<List<RiskFactorDescription>> hearSimRiskFactors,
            IPersistent<List<RiskFactorDescription>> otoAccessRiskFactors,
            IPathService pathService)
        {
            this.userChoice = userChoice;
            this.hearSimScreeners = hearSimScreeners;
            this.otoAccessScreeners = otoAccessScreeners;
            this.hearSimFacilities = hearSimFacilities;
            this.otoAccessFacilities = otoAccessFacilities;
            this.hearSimRiskFactors = hearSimRiskFactors;
            this.otoAccessRiskFactors = otoAccessRiskFactors;
            this.pathService = pathService;
        }

        /// <summary>
        /// Only reports a status line; no configuration is read here, and all loading happens later
        /// in MigrateAsync.
        /// </summary>
        public Task Initialize(System.IProgress<string> progress)
        {
            progress.Report("Loading configuration");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null when the step is skipped or completes, and a user-facing message when it is
        /// cancelled or a restore or write fails. The whole body runs inside Task.Run, so the file
        /// checks and blocking reads and writes stay off the calling thread.
        /// </summary>
        public async Task<string> MigrateAsync(MultiProgress progress, CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                // Both flags must be true; if either is false the method returns null at once, so
                // the caller cannot tell a skip from a success.
                if (!userChoice.IsConfigurationSelected || !userChoice.IsConfigurationEnabled)
                {
                    return null;
                }

                Log.Info("Migration configuration starts.");
                Log.Info("Sources:");
                Log.Info("    Screeners: " + pathService.ScreenersPath);
                Log.Info("    Facilities: " + pathService.FacilitiesPath);
                Log.Info("    Risk factors: " + pathService.RiskFactorsPath);

                progress.ReportMainProgress("Migrating configuration...");

                progress.SubProgressValue = 0;
                // A list left null means its file was missing; the summary at the end prints such
                // a list as "None" rather than a count.
                List<Screener> migratedScreeners = null;
                List<Facility> migratedFacilities = null;
                List<RiskFactorDescription> migratedRiskFactors = null;

                // A missing file is logged and reported but does not stop migration; the next list
                // is still tried.
                if (File.Exists(pathService.ScreenersPath))
                {
                    try
                    {
                        // Cancellation is checked only once per list, before its restore starts,
                        // so a restore or write already under way is never interrupted.
                        if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";

                        progress.ReportSubProgress("Restoring screeners...");
                        // migrating
                        migratedScreeners = hearSimScreeners.Restore();

                        Log.Info("Migrated screeners:");
                        migratedScreeners.ForEach(s => Log.Info("    Id: " + s.Id));

                        // The write happens only after Restore succeeds, so a failed restore
                        // leaves the target untouched.
                        otoAccessScreeners.OverWrite(migratedScreeners);
                    }
                    catch (PersistentFailedException ex)
                    {
                        // Only PersistentFailedException is caught. It stops the remaining lists,
                        // but lists already written stay written. Any other exception faults the
                        // returned task instead of producing a message.
                        Log.Error("Error while write/restore Screeners. Exception: " + ex.Message);
                        progress.ReportMainProgress("Error while migrating Screeners.");
                        return "Error while migrating Screeners.\n";
                    }
                }
                else
                {
                    progress.ReportMainProgress("Screeners file not found.");
                    Log.Error("Screeners file does not exist.");
                }

                // Sub-progress moves in fixed steps of 0, 30, 60 and 100, one per list plus
                // completion, whether or not a list's file was found.
                progress.SubProgressValue = 30;
                if (File.Exists(pathService.FacilitiesPath))
                {
                    try
                    {
                        if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";

                        progress.ReportSubProgress("Restoring facilities...");

                        migratedFacilities = hearSimFacilities.Restore();

                        Log.Info("Migrated facilities:");
                        migratedFacilities.ForEach(f => Log.Info("    Id: " + f.Name));

                        otoAccessFacilities.OverWrite(migratedFacilities);
                    }
                    catch (PersistentFailedException ex)
                    {
                        Log.Error("Error while write/restore Facilities. Exception: " + ex.Message);
                        progress.ReportMainProgress("Error while migrating Facilities.");
                        return "Error while migrating Facilities.\n";
                    }
                }
                else
                {
                    progress.ReportMainProgress("Facilities file not found.");
                    Log.Error("Facilities file does not exist.");
                }

                progress.SubProgressValue = 60;
                if (File.Exists(pathService.RiskFactorsPath))
                {
                    try
                    {
                        if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";
                        progress.ReportSubProgress("Restoring risk factors...");

                        migratedRiskFactors = hearSimRiskFactors.Restore();

                        Log.Info("Migrated risk factors:");
                        migratedRiskFactors.ForEach(rf => Log.Info("    " + rf.Text));

                        // Risk factors go through IPersistent.Store rather than a ListService
                        // OverWrite, because that is the only write the interface type of this
                        // field exposes.
                        otoAccessRiskFactors.Store(migratedRiskFactors);
                    }
                    catch (PersistentFailedException ex)
                    {
                        Log.Error("Error while write/restore RiskFactors. Exception: " + ex.Message);
                        progress.ReportMainProgress("Error while migrating RiskFactors.");
                        return "Error while migrating RiskFactors.\n";
                    }
                }
                else
                {
                    progress.ReportMainProgress("Risk Factors file not found.");
                    Log.Error("Risk Factors file does not exist.");
                }

                Log.Info("Migration configuration finished successfully.");
                // Reached only when no list failed, though any number of files may have been
                // absent, so "finished successfully" can follow three "not found" messages.
                Log.Info("    Nr of Screeners: " + (migratedScreeners == null ? "None" : migratedScreeners.Count.ToString()));
                Log.Info("    Nr of Facilities: " + (migratedFacilities == null ? "None" : migratedFacilities.Count.ToString()));
                Log.Info("    Nr of Risk factors: " + (migratedRiskFactors == null ? "None" : migratedRiskFactors.Count.ToString()));

                // An empty main message clears whatever status the last list left, including a
                // "not found" notice.
                progress.ReportMainProgress("");
                progress.SubProgressValue = 100;
                return null;
            });
        }

        /// <summary>
        /// Uses the same gate as MigrateAsync. When it passes, it sends each of the three
        /// configuration files that still exists to the recycle bin, skipping missing ones without
        /// error.
        /// </summary>
        public Task Clear()
        {
            if (!userChoice.IsConfigurationSelected || !userChoice.IsConfigurationEnabled)
            {
                return Task.CompletedTask;
            }

            var configurationFilePaths = new[]
                                         {
                                             pathService.ScreenersPath,
                                             pathService.FacilitiesPath,
                                             pathService.RiskFactorsPath
                                         };
            foreach (var filePath in configurationFilePaths)
            {
                if (File.Exists(filePath))
                {
                    // With UIOption.OnlyErrorDialogs no confirmation is shown, but a failure can
                    // raise a dialog and an exception, and that exception is not caught here.
                    FileSystem.DeleteFile(filePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
            }

            return Task.CompletedTask;
        }
    }
}

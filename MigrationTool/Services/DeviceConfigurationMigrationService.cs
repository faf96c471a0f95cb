/*
 * Moves the old test protocol list and device option flags into the new stores, and later lets the
 * old files be removed. MigrateAsync restores each old file through its XmlSerializer. The whole
 * protocol list then replaces the protocol ListService contents, while device options are copied
 * flag by flag onto the object DeviceOptionsService already holds. MigrateAsync and Clear check
 * the same pair of UserChoice flags and read the same IPathService paths, so a section the user
 * did not pick is neither migrated nor deleted. Initialize does nothing but report a status line.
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
    /// <summary>
    /// Copies test protocols and device options from the old files, protocols first. A missing file
    /// is logged and skipped. The first failure returns its message, and the remaining step is not
    /// run.
    /// </summary>
    internal class DeviceConfigurationMigrationService : IMigrationService, IInitializable
    {
        private readonly UserChoice userChoice;
        /// <summary>
        /// The hearSim fields read the old files and the otoAccess fields receive the data. Only
        /// MigrateAsync uses these four.
        /// </summary>
        private readonly XmlSerializer<List<Protocol>> hearSimProtocols;
        private readonly ListService<Protocol> otoAccessProtocols;
        private readonly XmlSerializer<DeviceOptions> hearSimDeviceOptions;
        private readonly DeviceOptionsService otoAccessDeviceOptions;
        /// <summary>
        /// Paths are read from here on every use, not cached. The same properties feed the
        /// existence checks, the log lines and Clear.
        /// </summary>
        private readonly IPathService pathService;

        /// <summary>
        /// Static, so every instance writes through one logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceConfigurationMigrationService));

        public DeviceConfigurationMigrationService(
            UserChoice userChoice,
            XmlSerializer<List<Protocol>> hearSimProtocols,
            ListService<Protocol> otoAccessProtocols,
            XmlSerializer<DeviceOptions> hearSimDeviceOptions,
            DeviceOptionsService otoAccessDeviceOptions,
            IPathService pathService)
        {
            this.userChoice = userChoice;
            this.hearSimProtocols = hearSimProtocols;
            this.otoAccessProtocols = otoAccessProtocols;
            this.hearSimDeviceOptions = hearSimDeviceOptions;
            this.otoAccessDeviceOptions = otoAccessDeviceOptions;
            this.pathService = pathService;
        }

        /// <summary>
        /// Loads nothing. Its only effect is the status text, and the returned task is already
        /// complete.
        /// </summary>
        public Task Initialize(System.IProgress<string> progress)
        {
            progress.Report("Loading configuration");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs on a pool thread. A null result means success or a skipped section, and a string is
        /// the message to show.
        /// </summary>
        public async Task<string> MigrateAsync(MultiProgress progress, CancellationToken cancelToken)
        {
            // Each return inside the lambda, early or final, becomes the method's result through
            // this await.
            return await Task.Run(() =>
            {
                // Both flags must be set; otherwise nothing is read, logged or written.
                if (!userChoice.IsDeviceConfigurationSelected || !userChoice.IsDeviceConfigurationEnabled)
                {
                    return null;
                }

                Log.Info("Migration device configuration starts.");
                Log.Info("Source:");
                Log.Info("    Protocols: " + pathService.ProtocolsPath);
                Log.Info("    Device options: " + pathService.DeviceOptionsPath);

                progress.ReportMainProgress("Migrating device configuration...");

                // Starts at 0 and stays there if the protocol step returns early.
                progress.SubProgressValue = 0;
                List<Protocol> migratedProtocols = null;
                // Both stay null unless their restore succeeds, and the summary log at the end
                // prints "None" for a null.
                DeviceOptions migratedDeviceOptions = null;

                // File.Exists also returns false for a null or empty path, so such a path counts
                // as a missing file.
                if (File.Exists(pathService.ProtocolsPath))
                {
                    try
                    {
                        // Cancellation is seen only before each step whose file exists. A step
                        // that has started finishes.
                        if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";

                        progress.ReportSubProgress("Restoring protocols...");
                        // migrating
                        migratedProtocols = hearSimProtocols.Restore();
                        Log.Info("Migrated protocols:");
                        migratedProtocols.ForEach(p => Log.Info("    " + p.Name));

                        // Runs only after the whole list was restored and logged, so a restore
                        // failure leaves the new protocol list as it was.
                        otoAccessProtocols.OverWrite(migratedProtocols);
                    }
                    catch (PersistentFailedException ex)
                    {
                        Log.Error("Error while write/restore Protocols. Exception: " + ex.Message);
                        progress.ReportMainProgress("Error while migrating Protocols.");
                        // Returning here skips the device options step and leaves sub-progress at
                        // 0.
                        return "Error while migrating Protocols.\n";
                    }
                }
                else
                {
                    progress.ReportMainProgress("Protocols file not found.");
                    // A missing file is reported but not treated as a failure, and the device
                    // options step still runs.
                    Log.Error("Protocols file does not exist.");
                }

                // Two steps, so sub-progress reads 0, 50, then 100.
                progress.SubProgressValue = 50;
                if (File.Exists(pathService.DeviceOptionsPath))
                {
                    // Only PersistentFailedException is caught. Any other exception leaves the
                    // awaited task faulted instead of returning a message.
                    try
                    {
                        if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";

                        progress.ReportSubProgress("Restoring device options...");

                        // Restore finishes before any flag is touched, so a restore failure copies
                        // none of them.
                        migratedDeviceOptions = hearSimDeviceOptions.Restore();

                        Log.Info("Device options restored:");
                        // Flags are copied one by one onto the object held by
                        // otoAccessDeviceOptions rather than replacing it. Anything on that object
                        // not listed here keeps its current value.
                        otoAccessDeviceOptions.DeviceOptions.AutoIdEnabled = migratedDeviceOptions.AutoIdEnabled;
                        // Each value is logged from the restored object, in the same order as the
                        // assignments.
                        Log.Info(string.Format("   AutoIdEnabled: {0}", migratedDeviceOptions.AutoIdEnabled));
                        otoAccessDeviceOptions.DeviceOptions.CommentsEnabled = migratedDeviceOptions.CommentsEnabled;
                        Log.Info(string.Format("   CommentsEnabled: {0}", migratedDeviceOptions.CommentsEnabled));
                        otoAccessDeviceOptions.DeviceOptions.LoginEnabled = migratedDeviceOptions.LoginEnabled;
                        Log.Info(string.Format("   LoginEnabled: {0}", migratedDeviceOptions.LoginEnabled));
                        otoAccessDeviceOptions.DeviceOptions.PrinterEnabled = migratedDeviceOptions.PrinterEnabled;
                        Log.Info(string.Format("   PrinterEnabled: {0}", migratedDeviceOptions.PrinterEnabled));
                        otoAccessDeviceOptions.DeviceOptions.QuickTestEnabled = migratedDeviceOptions.QuickTestEnabled;
                        Log.Info(string.Format("   QuickTestEnabled: {0}", migratedDeviceOptions.QuickTestEnabled));
                        otoAccessDeviceOptions.DeviceOptions.StopReasonEnabled = migratedDeviceOptions.StopReasonEnabled;
                        Log.Info(string.Format("   StopReasonEnabled: {0}", migratedDeviceOptions.StopReasonEnabled));
                        otoAccessDeviceOptions.DeviceOptions.TestFieldsEnabled = migratedDeviceOptions.TestFieldsEnabled;
                        Log.Info(string.Format("   TestFieldsEnabled: {0}", migratedDeviceOptions.TestFieldsEnabled));
                    }
                    catch (PersistentFailedException ex)
                    {
                        Log.Error("Error while write/restore Device setup. Exception: " + ex.Message);
                        progress.ReportMainProgress("Error while migrating Device setup.");
                        // Protocols already written in the first step stay in place. Nothing is
                        // undone.
                        return "Error while migrating Device setup.\n";
                    }
                }
                else
                {
                    progress.ReportMainProgress("Device Options file not found.");
                    Log.Error("Device Options file does not exist.");
                }

                // Logged as a success even when one or both files were missing.
                Log.Info("Migration device configuration finished successfully.");
                Log.Info("    Nr of protocols: " + (migratedProtocols == null ? "None" : migratedProtocols.Count.ToString()));
                // "7" is the number of flags copied above. Change it if a flag is added or
                // removed.
                Log.Info("    Nr of device options: " + (migratedDeviceOptions == null ? "None" : "7"));

                // Resets the main message to empty, then marks sub-progress complete.
                progress.ReportMainProgress("");
                progress.SubProgressValue = 100;
                return null;
            });
        }

        /// <summary>
        /// Sends the protocol and device-option files to the recycle bin, only when this section
        /// was chosen. It does not look at the migration result.
        /// </summary>
        public Task Clear()
        {
            // Same gate as MigrateAsync, so an unselected section keeps its files.
            if (!userChoice.IsDeviceConfigurationSelected || !userChoice.IsDeviceConfigurationEnabled)
            {
                return Task.CompletedTask;
            }

            // The same two paths MigrateAsync read, fetched again from pathService at call time.
            var configurationFilePaths = new[]
                                         {
                                             pathService.ProtocolsPath,
                                             pathService.DeviceOptionsPath,
                                         };
            foreach (var filePath in configurationFilePaths)
            {
                // A file that is already gone is skipped, so a second call finds nothing and
                // deletes nothing.
                if (File.Exists(filePath))
                {
                    // The deletion runs synchronously on the calling thread, even though the
                    // method returns a Task.
                    FileSystem.DeleteFile(filePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
            }

            return Task.CompletedTask;
        }
    }
}

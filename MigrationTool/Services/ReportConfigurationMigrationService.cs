/*
 * Copies the old report settings when the user chose that section and at least one of its files
 * exists. MigrateAsync runs on a worker thread. It restores the header through the injected
 * serializer and writes the header text and format into the report configuration service. It then
 * loads the logo from its file path. Sub-progress is set to 0 before the header, 50 before the
 * logo and 100 at the end. Clear is called on its own and recycles the same two files under the
 * same selection check. Initialize only reports one progress line.
 */
using System;
using File = System.IO.File;
using System.Threading;
using System.Threading.Tasks;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Services.Print;
using Seldavex.Lordevan.Utilities;
using log4net;
using Microsoft.VisualBasic.FileIO;

namespace MigrationTool.Services
{
    /// <summary>
    /// Copies the report header (text and format) and then the report logo from the old files. A
    /// missing file is logged and skipped. A header that can't be read returns its message, and the
    /// logo is not copied.
    /// </summary>
    internal class ReportConfigurationMigrationService : IMigrationService, IInitializable
    {
        /// <summary>
        /// MigrateAsync and Clear act only when both the selection flag and the files-present flag
        /// are true.
        /// </summary>
        private readonly UserChoice userChoice;
        /// <summary>
        /// Gives back the earlier header data; only its Header and ReportFormat are copied across.
        /// </summary>
        private readonly XmlSerializer<ReportConfigurationService.Data> hearSimReportHeader;
        /// <summary>
        /// The target settings: header text, report format and logo are all written into it.
        /// </summary>
        private readonly IReportConfigurationService otoAccessReportConfiguration;
        private readonly IPathService pathService;

        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportConfigurationMigrationService));

        public ReportConfigurationMigrationService(
            UserChoice userChoice,
            XmlSerializer<ReportConfigurationService.Data> hearSimReportHeader,
            IReportConfigurationService otoAccessReportConfiguration,
            IPathService pathService)
        {
            this.userChoice = userChoice;
            this.hearSimReportHeader = hearSimReportHeader;
            this.otoAccessReportConfiguration = otoAccessReportConfiguration;
            this.pathService = pathService;
        }

        /// <summary>
        /// Only reports a progress line and completes at once; nothing is loaded here.
        /// </summary>
        public Task Initialize(IProgress<string> progress)
        {
            progress.Report("Loading configuration");

            return Task.CompletedTask;
        }

        public async Task<string> MigrateAsync(MultiProgress progress, CancellationToken cancelToken)
        {
            // Task.Run keeps the file checks and settings writes off the caller's thread. The
            // result is null on success or skip, and otherwise a message.
            return await Task.Run(() =>
            {
                // A skip returns null, the same as a success, so the caller cannot tell them
                // apart. The enabled flag turns false once neither file exists.
                if (!userChoice.IsReportConfigurationSelected || !userChoice.IsReportConfigurationEnabled)
                {
                    return null;
                }

                Log.Info("Migration report configuration starts.");
                Log.Info("Source:");
                Log.Info("    Report header: " + pathService.ReportHeaderPath);
                Log.Info("    Report logo: " + pathService.ReportLogoPath);

                progress.ReportMainProgress("Migrating report configuration...");

                progress.SubProgressValue = 0;
                // A missing header file is only logged and reported; the logo step still runs.
                if (File.Exists(pathService.ReportHeaderPath))
                {
                    try
                    {
                        // Cancellation is checked only before each of the two steps. A step that
                        // has started runs to its end.
                        if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";

                        progress.ReportSubProgress("Restoring report header...");

                        var migratedReportHeader = hearSimReportHeader.Restore();
                        Log.Info("Migrated report header: " + migratedReportHeader.Header + ", " + migratedReportHeader.ReportFormat);

                        otoAccessReportConfiguration.HeaderText = migratedReportHeader.Header;
                        otoAccessReportConfiguration.ReportFormat = migratedReportHeader.ReportFormat;
                    }
                    catch (PersistentFailedException ex)
                    {
                        Log.Error("Error while write/restore Report header. Exception: " + ex.Message);
                        progress.ReportMainProgress("Error while migrating Report header.");
                        return "Error while migrating Report header.\n";
                    }
                }
                else
                {
                    progress.ReportMainProgress("Report header file not found.");
                    Log.Error("Report header file does not exist.");
                }

                // The header step is finished or skipped at this point, so progress is at the
                // halfway mark.
                progress.SubProgressValue = 50;
                if (File.Exists(pathService.ReportLogoPath))
                {
                    if (cancelToken.IsCancellationRequested) return "Migration stopped by user.";

                    progress.ReportSubProgress("Restoring report logo...");

                    // The old logo file holds the image as it was loaded.
                    otoAccessReportConfiguration.LoadLogoFromFile(pathService.ReportLogoPath);
                    Log.Info("Migrated report logo.");
                }
                else
                {
                    progress.ReportMainProgress("Report logo file not found.");
                    Log.Error("Report logo file does not exist.");
                }

                Log.Info("Migration report configuration finished successfully.");

                // Clears the main progress text before the sub-progress is set to 100.
                progress.ReportMainProgress("");
                progress.SubProgressValue = 100;
                return null;
            });
        }

        /// <summary>
        /// Sends the report header and logo files to the recycle bin, only when this section was
        /// chosen.
        /// </summary>
        public Task Clear()
        {
            // The same check as in MigrateAsync, so an unchosen section keeps its files.
            if (!userChoice.IsReportConfigurationSelected || !userChoice.IsReportConfigurationEnabled)
            {
                return Task.CompletedTask;
            }

            // Each file is checked on its own, so a file that is present is recycled even when the
            // other is missing.
            foreach (var filePath in new[] { pathService.ReportHeaderPath, pathService.ReportLogoPath })
            {
                if (File.Exists(filePath))
                {
                    // OnlyErrorDialogs hides the progress dialog but still shows errors.
                    // SendToRecycleBin moves the file to the recycle bin rather than deleting it.
                    FileSystem.DeleteFile(filePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
            }

            return Task.CompletedTask;
        }
    }
}

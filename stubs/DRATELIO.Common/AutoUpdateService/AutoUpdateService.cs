// Stand-in for DRATELIO.Common.AutoUpdateService (IAutoUpdateService, AutoUpdateService): the update server
// can't be had, so the releases are read from a local folder, named under UpdateFolder in
// %ProgramData%\HearSIM\ApplicationSettings.xml. In it, <product name>.xml gives a product's newest release,
// e.g. <Release><Version>2.1.0</Version><ReleaseNotes>...</ReleaseNotes><File>Setup.msi</File></Release>,
// and the file it names lies beside it. With no folder set, no file for the product or no newer version,
// there is no update.
using System;
using System.IO;
using System.Xml.Linq;
using DRATELIO.Common.AutoUpdate.Common.Models;
using log4net;

namespace DRATELIO.Common.AutoUpdateService
{
    public interface IAutoUpdateService
    {
        event EventHandler<Exception> ExceptionOccurred;

        /// <summary>
        /// Asks for an update of the software or device firmware named <paramref name="productName" />.
        /// </summary>
        UpdateRequestResult CheckForUpdate(string productName, Version installedVersion, string serialNumber = null);
    }

    public class AutoUpdateService : IAutoUpdateService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AutoUpdateService));

        private static readonly string SettingsFile =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HearSIM", "ApplicationSettings.xml");

        /// <summary>
        /// Raised when talking to the update server fails; the stand-in talks to none, so it is never raised.
        /// </summary>
        public event EventHandler<Exception> ExceptionOccurred { add { } remove { } }

        public UpdateRequestResult CheckForUpdate(string productName, Version installedVersion, string serialNumber = null)
        {
            var folder = File.Exists(SettingsFile) ? XDocument.Load(SettingsFile).Root.Element("UpdateFolder")?.Value : null;
            var releaseFile = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, productName + ".xml");
            var release = releaseFile != null && File.Exists(releaseFile) ? XDocument.Load(releaseFile).Root : null;
            if (release == null || Version.Parse(release.Element("Version").Value) <= installedVersion)
            {
                Log.Info($"No update for {productName} {installedVersion} in the update folder '{folder}'.");
                return new UpdateRequestResult { UpdateAvailable = false };
            }

            return new UpdateRequestResult
            {
                UpdateAvailable = true,
                Version = release.Element("Version").Value,
                ReleaseNotes = release.Element("ReleaseNotes")?.Value,
                FilePath = Path.Combine(folder, release.Element("File").Value)
            };
        }
    }
}

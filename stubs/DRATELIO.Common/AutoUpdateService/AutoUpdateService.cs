// Stand-in for DRATELIO.Common.AutoUpdateService (IAutoUpdateService, AutoUpdateService): the update server
// can't be had, so every check reports that no update is available.
using System;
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

        /// <summary>
        /// Raised when talking to the update server fails; with no server, nothing is asked and nothing fails.
        /// </summary>
        public event EventHandler<Exception> ExceptionOccurred { add { } remove { } }

        public UpdateRequestResult CheckForUpdate(string productName, Version installedVersion, string serialNumber = null)
        {
            Log.Info($"No update server: no update for {productName} {installedVersion}.");
            return new UpdateRequestResult { UpdateAvailable = false };
        }
    }
}

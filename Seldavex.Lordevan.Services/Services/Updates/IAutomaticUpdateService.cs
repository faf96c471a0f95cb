using System;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdate.Common.Models;
using Seldavex.Lordevan.Modules.Dialog;

namespace Seldavex.Lordevan.Services.Updates
{
    /// <summary>
    /// Asks the update server for new software and device firmware.
    /// </summary>
    public interface IAutomaticUpdateService
    {
        /// <summary>
        /// The answer of the last software check; null before the first.
        /// </summary>
        UpdateRequestResult AvailableUpdate { get; }

        /// <summary>
        /// Checks for new software.
        /// </summary>
        /// <returns>True when an update is available.</returns>
        Task<bool> CheckNow();

        void DownloadAndStartSoftwareUpdate(IDialogPresenter dialogPresenter);

        UpdateRequestResult CheckForFirmwareUpdate(string deviceName, Version firmwareVersion, string serialNumber,
            IDialogPresenter dialogPresenter, Action requestTransfer);

        /// <param name="requestTransfer">Readies the device before the firmware is sent to it.</param>
        void DownloadAndStartFirmwareUpdate(UpdateRequestResult update, IDialogPresenter dialogPresenter, Action requestTransfer);
    }
}

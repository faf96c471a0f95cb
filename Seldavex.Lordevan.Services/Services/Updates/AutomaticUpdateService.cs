using System;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdate.Common.Models;
using DRATELIO.Common.AutoUpdateService;
using log4net;
using Prism.Mvvm;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Updates
{
    /// <summary>
    /// Checks for new software once a day by itself (the first start of a day) and whenever asked;
    /// the last answer is stored in <see cref="Data" />, and a found update is notified.
    /// </summary>
    public class AutomaticUpdateService : BindableBase, IAutomaticUpdateService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AutomaticUpdateService));

        private readonly IPersistent<Data> persistent;
        private readonly IAutoUpdateService autoUpdateService;
        private readonly INotificationService notificationService;
        private Data data;

        public AutomaticUpdateService(IPersistent<Data> persistent, IAutoUpdateService autoUpdateService, INotificationService notificationService)
        {
            this.persistent = persistent;
            this.autoUpdateService = autoUpdateService;
            this.notificationService = notificationService;
            try
            {
                data = persistent.Restore() ?? new Data();
            }
            catch (PersistentFailedException)
            {
                data = new Data();
            }

            if (data.LastCheck.Date != DateTime.Today)
            {
                CheckAutomatically();
            }
        }

        public UpdateRequestResult AvailableUpdate => data.AvailableUpdate;

        public async Task<bool> CheckNow()
        {
            var update = await Task.Run(() => autoUpdateService.CheckForUpdate(ApplicationInfo.ProductName, ApplicationInfo.AssemblyVersion));
            var checkedData = new Data { LastCheck = DateTime.Now, AvailableUpdate = update };
            try
            {
                persistent.Store(checkedData);
            }
            catch (PersistentFailedException e)
            {
                Log.Error(e);
            }

            data = checkedData;
            OnPropertyChanged(nameof(AvailableUpdate));
            return data.AvailableUpdate?.UpdateAvailable == true;
        }

        public void DownloadAndStartSoftwareUpdate(IDialogPresenter dialogPresenter)
        {
            DownloadAndStart(AvailableUpdate, ApplicationInfo.ProductName);
        }

        public UpdateRequestResult CheckForFirmwareUpdate(string deviceName, Version firmwareVersion, string serialNumber,
            IDialogPresenter dialogPresenter, Action requestTransfer)
        {
            return autoUpdateService.CheckForUpdate(deviceName, firmwareVersion, serialNumber);
        }

        public void DownloadAndStartFirmwareUpdate(UpdateRequestResult update, IDialogPresenter dialogPresenter, Action requestTransfer)
        {
            DownloadAndStart(update, "firmware");
        }

        /// <summary>
        /// The update server, which would serve the installer, can't be had: its stand-in never
        /// reports an update, and an answer carries nothing to download.
        /// </summary>
        private static void DownloadAndStart(UpdateRequestResult update, string product)
        {
            Log.Info(update?.UpdateAvailable == true
                ? $"The {product} update can't be downloaded: there is no update server."
                : $"No {product} update to download.");
        }

        private async void CheckAutomatically()
        {
            if (await CheckNow())
            {
                notificationService.Notify(nameof(AutomaticUpdateService), Strings.AutomaticUpdate_Notification_UpdateAvailable);
            }
        }

        public class Data
        {
            public DateTime LastCheck { get; set; }

            public UpdateRequestResult AvailableUpdate { get; set; }
        }
    }
}

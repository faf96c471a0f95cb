using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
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

        /// <summary>
        /// Starts a downloaded file: the software's installer or the firmware's updater.
        /// </summary>
        public Action<string> Start { get; set; } = file => Process.Start(file);

        public void DownloadAndStartSoftwareUpdate(IDialogPresenter dialogPresenter)
        {
            DownloadAndStart(AvailableUpdate, ApplicationInfo.ProductName);
        }

        public UpdateRequestResult CheckForFirmwareUpdate(string deviceName, Version firmwareVersion, string serialNumber,
            IDialogPresenter dialogPresenter, Action requestTransfer)
        {
            return autoUpdateService.CheckForUpdate(deviceName, firmwareVersion, serialNumber);
        }

        /// <summary>
        /// The device is released before the updater, which sends it the firmware, is started.
        /// </summary>
        public async void DownloadAndStartFirmwareUpdate(UpdateRequestResult update, IDialogPresenter dialogPresenter, Action requestTransfer)
        {
            await Ended.After(requestTransfer);
            DownloadAndStart(update, "firmware");
        }

        /// <summary>
        /// Downloads the update's file (from the release folder of the update service's stand-in)
        /// into a temporary folder and starts it there.
        /// </summary>
        private void DownloadAndStart(UpdateRequestResult update, string product)
        {
            if (update?.UpdateAvailable != true)
            {
                Log.Info($"No {product} update to download.");
                return;
            }

            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var file = Path.Combine(folder, Path.GetFileName(update.FilePath));
            System.IO.File.Copy(update.FilePath, file);
            Log.Info($"Starting the {product} update {update.Version}: {file}");
            Start(file);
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

        /// <summary>
        /// Learns when an async void method (such as the device panel's request to release the
        /// device) has ended: it is called under this context, which it tells of its end, while
        /// its awaits go on in the caller's context.
        /// </summary>
        private sealed class Ended : SynchronizationContext
        {
            private readonly SynchronizationContext caller = Current;
            private readonly TaskCompletionSource<bool> ended = new TaskCompletionSource<bool>();
            private int running;

            public static Task After(Action action)
            {
                var context = new Ended();
                SetSynchronizationContext(context);
                try
                {
                    action();
                }
                finally
                {
                    SetSynchronizationContext(context.caller);
                }

                if (context.running == 0)
                {
                    context.ended.TrySetResult(true);
                }

                return context.ended.Task;
            }

            public override void Post(SendOrPostCallback d, object state) => (caller ?? new SynchronizationContext()).Post(d, state);

            public override void OperationStarted() => Interlocked.Increment(ref running);

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref running) == 0)
                {
                    ended.TrySetResult(true);
                }
            }
        }
    }
}

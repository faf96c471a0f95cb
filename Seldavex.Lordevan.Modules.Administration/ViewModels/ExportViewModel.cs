/*
 * Backs the export and upload administration view: it exposes the automatic export service and the
 * upload service provider for binding and opens dialogs for exporting settings, configuring
 * uploads, uploading a file manually, viewing upload history and configuring file formats. The
 * selected export format stays within the supported list. Whenever that list is assigned, in the
 * constructor and after the file format dialog closes, an unsupported selection is replaced by the
 * first supported format. OpenFile sets the target path for automatic export. UploadFileAsync
 * builds an open-file filter from the upload service's formats and encryption handling, then
 * passes the chosen file to the upload dialog and tracks the upload.
 */
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Updates;
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class ExportViewModel : NavigationViewModelBase
    {
        private IEnumerable<FileFormat> supportedExportFormats;

        private readonly IDialogPresenter dialogPresenter;

        private readonly FileFormatProvider fileFormatProvider;

        public ExportViewModel(
            IAutomaticExportService automaticExportService,
            UploadServiceProvider uploadServiceProvider,
            IDialogPresenter dialogPresenter,
            FileFormatProvider fileFormatProvider,
            ExportSettingsService exportSettingsService)
        {
            this.dialogPresenter = dialogPresenter;
            this.fileFormatProvider = fileFormatProvider;
            ExportSettingsService = exportSettingsService;
            AutomaticExportService = automaticExportService;
            UploadServiceProvider = uploadServiceProvider;

            // Assigning through the property setter runs the selection check, which reads
            // AutomaticExportService, so that property must be assigned before this line.
            SupportedExportFormats = this.fileFormatProvider.GetExportFileFormats();

            ExportSettingsCommand = DelegateCommand.FromAsyncHandler(ExportSettingsAsync);
            OpenFileCommand = new DelegateCommand(OpenFile);

            ConfigureUploadCommand = DelegateCommand.FromAsyncHandler(ConfigureUploadAsync);
            UploadFileCommand = DelegateCommand.FromAsyncHandler(UploadFileAsync);
            ShowUploadHistoryCommand = DelegateCommand.FromAsyncHandler(ShowUploadHistoryAsync);
            ConfigureFileFormatsCommand = DelegateCommand.FromAsyncHandler(ConfigureFileFormatsAsync);
        }

        protected override string ViewName => ViewNames.ExportView;

        public IEnumerable<FileFormat> SupportedExportFormats
        {
            get => supportedExportFormats;
            private set
            {
                supportedExportFormats = value;
                OnPropertyChanged(nameof(SupportedExportFormats));

                // When the list is empty, First throws instead of choosing a format.
                if (!supportedExportFormats.Contains(AutomaticExportService.SelectedExportFormat))
                {
                    AutomaticExportService.SelectedExportFormat = supportedExportFormats.First();
                }
            }
        }

        public ExportSettingsService ExportSettingsService { get; }

        public IAutomaticExportService AutomaticExportService { get; }

        public UploadServiceProvider UploadServiceProvider { get; }

        public DelegateCommand ExportSettingsCommand { get; }
        public DelegateCommand OpenFileCommand { get; }
        public DelegateCommand ConfigureUploadCommand { get; }
        public DelegateCommand UploadFileCommand { get; }
        public DelegateCommand ShowUploadHistoryCommand { get; }
        public DelegateCommand ConfigureFileFormatsCommand { get; }

        private async Task ExportSettingsAsync()
        {
            await dialogPresenter.ShowDialog(ViewNames.ExportSettingsView);
        }

        private void OpenFile()
        {
            // The dialog starts from the folder and name of the current export file name.
            var initialDirectory = Path.GetDirectoryName(AutomaticExportService.ExportFilename);
            var initialFilename = Path.GetFileName(AutomaticExportService.ExportFilename);

            // The extension and the filter depend on both the selected format and the encryption
            // flag, so the dialog matches the current export settings; the leading dot is added
            // here.
            var defaultExtension = $".{FileFormatProvider.GetExtension(AutomaticExportService.SelectedExportFormat, AutomaticExportService.EncryptExportFile)}";
            var fileFormatFilter = FileFormatProvider.GetFileFormatFilter(AutomaticExportService.SelectedExportFormat, AutomaticExportService.EncryptExportFile);
            var filterIndex = 0;
            var fileName = dialogPresenter.ShowSaveFileDialog(defaultExtension, initialFilename, fileFormatFilter, ref filterIndex, initialDirectory: initialDirectory);

            // When no file is chosen, the existing export file name stays unchanged.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            AutomaticExportService.ExportFilename = fileName;
        }

        private async Task ConfigureUploadAsync()
        {
            await dialogPresenter.ShowDialog(ViewNames.ConfigureUploadView);
            // RaiseChanges runs only after the dialog task completes, so any configuration the
            // dialog changed is already in place.
            UploadServiceProvider.RaiseChanges();
        }

        private async Task UploadFileAsync()
        {
            var uploadService = UploadServiceProvider.Get();

            // Nothing happens if the service is not configured or its format list is null or
            // empty; comparing with == true turns a null result into false.
            if (uploadService.IsConfigured && uploadService.SupportedExportFormats?.Any() == true)
            {
                var supportedExportFormatFilters = new List<string>();

                foreach (var exportFormat in uploadService.SupportedExportFormats)
                {
                    // Each format adds one or two filter entries, with Both adding the plain entry
                    // before the encrypted one. For example, two formats handled with Both give
                    // four entries; any other handling value adds none.
                    switch (uploadService.EncryptedFileHandling)
                    {
                        case EncryptedFileHandling.Both:

                            supportedExportFormatFilters.Add(FileFormatProvider.GetFileFormatFilter(exportFormat, false));
                            supportedExportFormatFilters.Add(FileFormatProvider.GetFileFormatFilter(exportFormat, true));
                            

                            break;
                        case EncryptedFileHandling.NotEncryptedFiles:
                            supportedExportFormatFilters.Add(FileFormatProvider.GetFileFormatFilter(exportFormat, false));
                            break;

                        case EncryptedFileHandling.EncryptedFilesOnly:
                            supportedExportFormatFilters.Add(FileFormatProvider.GetFileFormatFilter(exportFormat, true));
                            break;
                    }
                }

                // The entries are joined with "|" into a single filter string, and filter index 0
                // is passed in by reference.
                var filter = string.Join("|", supportedExportFormatFilters);

                var filterIndex = 0;
                var fileName = dialogPresenter.ShowOpenFileDialog(filter, ref filterIndex);

                if (!string.IsNullOrEmpty(fileName))
                {
                    await dialogPresenter.ShowUploadFileDialog(fileName);
                    // The event is tracked only after the upload dialog task completes, and it
                    // records the upload target with a manual trigger.
                    Tracker.Instance.TrackEvent("FTPUPLOAD", "Manual", "Unknown", properties: new List<Tuple<string, string>>() { new Tuple<string, string>("Target", $"{uploadService.UploadTarget}"), new Tuple<string, string>("Trigger", "Manual") });
                }
            }
        }

        private async Task ShowUploadHistoryAsync()
        {
            await dialogPresenter.ShowDialog(ViewNames.UploadHistoryView);
        }

        private async Task ConfigureFileFormatsAsync()
        {
            await dialogPresenter.ShowDialog(ViewNames.ConfigureFileFormatsView);
            // The format list is reloaded after the dialog closes, and assigning it through the
            // setter checks the selected format again.
            SupportedExportFormats = fileFormatProvider.GetExportFileFormats();
        }

        /// <summary>
        /// These are fixed option lists shared by all instances, in the order shown.
        /// </summary>
        public static UploadTarget[] UploadTargets { get; } =

        {
            UploadTarget.WebDav, UploadTarget.FtpServer
        };

        public static UploadedFileAction[] Actions { get; } =
        {
            UploadedFileAction.KeepFile, UploadedFileAction.DeleteFile, UploadedFileAction.MoveFile
        };
    }
}

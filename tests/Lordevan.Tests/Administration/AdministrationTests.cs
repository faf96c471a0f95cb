using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdate.Common.Models;
using DRATELIO.Common.AutoUpdateService;
using Prism.Regions;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Administration.ViewModels;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Services.Updates;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;
using Xunit;
using File = Seldavex.Lordevan.Utilities.File;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;

namespace Lordevan.Tests.Administration
{
    /// <summary>
    /// The Administration segment's jobs through its view models, over the services as 003's
    /// Bootstrapper builds them (settings kept in memory). The audit log, pick-list, logo and
    /// upload-settings view models hold WPF types and can't be built here.
    /// </summary>
    public class AdministrationTests
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly Dialogs dialogs = new Dialogs();
        private readonly FileFormatProvider fileFormats = new FileFormatProvider(new StaticValueProvider<List<FileFormatOption>>(new List<FileFormatOption>()));
        private readonly FtpUploadService ftp = new FtpUploadService(new StaticValueProvider<FtpUploadService.FtpData>(new FtpUploadService.FtpData()), null);

        private static NavigationContext Context(NavigationParameters parameters = null) => new NavigationContext(null, null, parameters ?? new NavigationParameters());

        private ExportViewModel ExportPage(AutomaticExportService automaticExport = null) => new ExportViewModel(
            automaticExport ?? new AutomaticExportService(new XmlSerializer<AutomaticExportService.Data>(new File(Path.Combine(folder, "AutomaticExport.xml"), new FileAccess())), null, folder),
            new UploadServiceProvider(ftp, new WebDavUploadService(new StaticValueProvider<WebDavUploadService.WebDavData>(new WebDavUploadService.WebDavData()), null)),
            dialogs, fileFormats, new ExportSettingsService(new StaticValueProvider<ExportSettingsService.Data>(new ExportSettingsService.Data())));

        [Fact]
        public async Task AutomaticExportFileIsChosenAndItsFormatFollowsTheOfferedFormats()
        {
            var automaticExport = new AutomaticExportService(new XmlSerializer<AutomaticExportService.Data>(new File(Path.Combine(folder, "AutomaticExport.xml"), new FileAccess())), null, folder);
            var page = ExportPage(automaticExport);
            automaticExport.EncryptExportFile = true;
            dialogs.FileName = Path.Combine(folder, "daily.xmlz");

            await page.OpenFileCommand.Execute();

            Assert.Equal(".xmlz Export.xmlz Encrypted XML files (*.xmlz)|*.xmlz", dialogs.Shown.Single());
            Assert.Equal(dialogs.FileName, automaticExport.ExportFilename);

            // Formats hidden in the file formats dialog are no longer offered, and the automatic
            // export moves to the first one left; at least one must stay.
            await ConfigureFileFormats(page, FileFormat.Xml);
            Assert.Equal(new[] { FileFormat.HiTrack }, page.SupportedExportFormats);
            Assert.Equal(Path.Combine(folder, "daily.txtz"), automaticExport.ExportFilename);
            Assert.NotEmpty(await ConfigureFileFormats(page, FileFormat.HiTrack, FileFormat.Xml));
            Assert.Equal(new[] { FileFormat.HiTrack }, page.SupportedExportFormats);
            await ConfigureFileFormats(page);
            Assert.Equal(new[] { FileFormat.Xml, FileFormat.HiTrack }, page.SupportedExportFormats);
            Assert.Equal(FileFormat.HiTrack, automaticExport.SelectedExportFormat);
        }

        /// <summary>
        /// Opens the file formats dialog from the export page, leaves only the given formats
        /// hidden and saves; gives the dialog's error when it does not close.
        /// </summary>
        private async Task<string> ConfigureFileFormats(ExportViewModel page, params FileFormat[] hidden)
        {
            var dialog = new ConfigureFileFormatsViewModel(fileFormats);
            var closed = false;
            dialog.RequestClose = () => closed = true;
            dialogs.Dialog = (name, parameters) =>
            {
                dialog.OnNavigatedTo(Context(parameters));
                dialog.FileFormatOptions.ToList().ForEach(o => o.IsVisible = !hidden.Contains(o.Format));
                dialog.SaveCommand.Execute();
                return null;
            };

            await page.ConfigureFileFormatsCommand.Execute();
            return closed ? string.Empty : dialog.ErrorMessage;
        }

        private static ConfigurationLists Settings(params Facility[] facilities)
        {
            ListService<T> List<T>(params T[] items) where T : System.ComponentModel.INotifyPropertyChanged => new ListService<T>(new StaticValueProvider<List<T>>(items.ToList()));
            return new ConfigurationLists(new DeviceOptionsService(new StaticValueProvider<DeviceOptions>(new DeviceOptions { LoginEnabled = facilities.Any() })),
                List<PatientField>(), List<PatientDetailField>(), List<Screener>(), List(facilities), List<PhysicianDescription>(),
                List<RiskFactorDescription>(), List<EthnicityDescription>(), List<LanguageDescription>(), List<InsuranceDescription>(),
                List<RaceDescription>(), List<NurseryTypeDescription>(), List<EducationLevelDescription>(), List<RelationshipDescription>());
        }

        [Fact]
        public async Task SettingsChosenInTheExportDialogAreImportedBack()
        {
            var exportDialog = new ExportSettingsViewModel(dialogs, new ConfigurationExportService(Settings(new Facility { Code = "N1", Text = "North" })));
            exportDialog.RequestClose = () => { };
            exportDialog.OnNavigatedTo(Context());
            exportDialog.ArePatientDetailFieldsSelected = false;
            exportDialog.AreAllConfigurationListsSelected = false;
            exportDialog.ConfigurationItems.Single(c => c.Configuration == Configuration.Facility).IsSelected = true;
            Assert.Null(exportDialog.AreAllConfigurationListsSelected);
            dialogs.FileName = Path.Combine(folder, "Settings.hsim");
            await exportDialog.ExportCommand.Execute();

            var target = Settings();
            var importDialog = new ImportSettingsViewModel(new ConfigurationImportService(target));
            importDialog.RequestClose = () => { };
            importDialog.OnNavigatedTo(Context(new NavigationParameters { { "FileName", dialogs.FileName } }));
            Assert.Equal(new[] { true, true, false }, new[] { importDialog.AreDeviceSettingsSelected, importDialog.ArePatientFieldsSelected, importDialog.ArePatientDetailFieldsSelected });
            Assert.Equal(Configuration.Facility, importDialog.ConfigurationItems.Single(c => c.IsSelected).Configuration);
            await importDialog.ImportCommand.Execute();

            var result = new ImportSettingsResultViewModel();
            result.OnNavigatedTo(Context(importDialog.Result));
            Assert.Equal(new[] { "DeviceSettings:1", "PatientFields:0", "Facility:1" }, result.ImportResults.Select(e => $"{e.Name}:{e.ImportedCount}"));
            var imported = target.Read(true, false, false, new[] { Configuration.Facility });
            Assert.True(imported.DeviceOptions.LoginEnabled);
            Assert.Equal("N1 North", string.Join(";", imported.Facility.Select(f => $"{f.Code} {f.Text}")));
        }

        [Fact]
        public async Task AFileIsUploadedByHandOnlyOnceTheUploadIsConfigured()
        {
            var page = ExportPage();
            dialogs.FileName = Path.Combine(folder, "tests.xmlz");
            await page.UploadFileCommand.Execute();
            Assert.Empty(dialogs.Shown);

            ftp.Address = "127.0.0.1";
            ftp.Username = "screening";
            ftp.Password = "secret";
            ftp.SupportedExportFormats = new[] { FileFormat.Xml, FileFormat.HiTrack };
            ftp.EncryptedFileHandling = EncryptedFileHandling.Both;
            await page.UploadFileCommand.Execute();

            Assert.Equal(new[]
            {
                "XML files (*.xml)|*.xml|Encrypted XML files (*.xmlz)|*.xmlz|HiTrack files (*.txt)|*.txt|Encrypted HiTrack files (*.txtz)|*.txtz",
                "upload " + dialogs.FileName
            }, dialogs.Shown);
        }

        /// <summary>
        /// The upload settings dialog shows the message of the failed connection test.
        /// </summary>
        [Fact]
        public async Task ConnectionTestWithNoServerFailsWithAMessage()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            foreach (IUploadClient client in new IUploadClient[] { new FtpClient($"127.0.0.1:{port}", "u", "p", false, true), new WebDavClient($"http://127.0.0.1:{port}", "u", "p") })
            {
                var result = await client.ConnectAsync();
                Assert.False(result.Success);
                Assert.NotEmpty(result.Exception.Message);
            }
        }

        [Fact]
        public async Task UpdateCheckByHandFindsNoUpdateAndDownloadsNothing()
        {
            var updates = new AutomaticUpdateService(new JsonSerializer<AutomaticUpdateService.Data>(new CryptedFile(Path.Combine(folder, "updateinfo"))), new AutoUpdateService(), new NotificationService());
            var about = new AboutViewModel(dialogs, new LocalSettingsService(new StaticValueProvider<LocalSettings>(new LocalSettings())), updates);
            var changed = new List<string>();
            about.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            about.OnNavigatedTo(Context());
            await about.CheckForUpdatesCommand.Execute();

            Assert.True(about.HasSearchedManually);
            Assert.False(updates.AvailableUpdate.UpdateAvailable);
            Assert.Empty(dialogs.Shown);
            Assert.Equal(new[] { nameof(AboutViewModel.AutomaticUpdateService), nameof(AboutViewModel.HasSearchedManually) }, changed);
        }

        /// <summary>
        /// Records what the dialogs were shown with and answers with <see cref="FileName"/> and
        /// <see cref="Dialog"/>.
        /// </summary>
        private class Dialogs : IDialogPresenter
        {
            public List<string> Shown { get; } = new List<string>();

            public string FileName { get; set; }

            public Func<string, NavigationParameters, NavigationParameters> Dialog { get; set; }

            public Task<NavigationParameters> ShowDialog(string viewName, NavigationParameters parameters = null) => Task.FromResult(Dialog(viewName, parameters));

            public Task<GenericDialogResult> ShowGenericDialog(string message, DialogType dialogType) => throw new NotSupportedException();

            public Task<GenericDialogResult> ShowGenericDialog(string title, string text, string firstButton, string secondButton) => throw new NotSupportedException();

            public Task<GenericDialogResult> ShowUpdateInformationDialog(UpdateRequestResult update)
            {
                Shown.Add("update");
                return Task.FromResult(GenericDialogResult.Cancelled);
            }

            public Task ShowUploadFileDialog(string file)
            {
                Shown.Add("upload " + file);
                return Task.CompletedTask;
            }

            public string ShowOpenFileDialog(string filter, ref int filterIndex, string initialDirectory = null)
            {
                Shown.Add(filter);
                return FileName;
            }

            public string ShowSaveFileDialog(string defaultExtension, string fileName, string filter, ref int filterIndex,
                bool createPrompt = false, bool overwritePrompt = true, string initialDirectory = null)
            {
                Shown.Add($"{defaultExtension} {fileName} {filter}");
                return FileName;
            }

            public string ShowOpenDirectoryDialog() => throw new NotSupportedException();
        }
    }
}

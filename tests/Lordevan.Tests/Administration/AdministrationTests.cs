/*
 * Drives the Administration view models over real services, with settings held in memory or in
 * files under the test's Folder. Every dialog a view model asks for goes to the shared
 * TestDialogPresenter. It records the dialog in Shown and answers it with File or through its
 * Dialog delegate, so the assertions read what a user would have been shown. xUnit builds a new
 * instance of the class for each test, so dialogs, fileFormats and ftp start fresh each time.
 * Within one test, the page and the dialog models the helpers make all share them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRATELIO.Common.AutoUpdateService;
using Prism.Regions;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Modules.Administration.ViewModels;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Services.Updates;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Administration
{
    /// <summary>
    /// The Administration segment's jobs through its view models, over the services as the
    /// Bootstrapper builds them (settings kept in memory). The audit log, pick-list, logo and
    /// upload-settings view models hold WPF types and can't be built here.
    /// </summary>
    public class AdministrationTests : TempFolderTests
    {
        private readonly TestDialogPresenter dialogs = new TestDialogPresenter();
        /// <summary>
        /// The one provider that the export page and every file formats dialog of a test read and
        /// write, so a save in the dialog shows up on the page.
        /// </summary>
        private readonly FileFormatProvider fileFormats = new FileFormatProvider(new StaticValueProvider<List<FileFormatOption>>(new List<FileFormatOption>()));
        /// <summary>
        /// An FtpData with nothing set leaves the upload unconfigured; the upload test fills it in
        /// later through the service's properties.
        /// </summary>
        private readonly FtpUploadService ftp = new FtpUploadService(new StaticValueProvider<FtpUploadService.FtpData>(new FtpUploadService.FtpData()), null);

        /// <summary>
        /// No region or target is given, only parameters, and null parameters become an empty set.
        /// </summary>
        private static NavigationContext Context(NavigationParameters parameters = null) => new NavigationContext(null, null, parameters ?? new NavigationParameters());

        /// <summary>
        /// A test can pass its own AutomaticExportService to inspect what the page changes on it;
        /// otherwise a fresh one is built over persistent data in Folder.
        /// </summary>
        private ExportViewModel ExportPage(AutomaticExportService automaticExport = null) => new ExportViewModel(
            automaticExport ?? new AutomaticExportService(Persistent<AutomaticExportService.Data>(), null, Folder),
            new UploadServiceProvider(ftp, new WebDavUploadService(new StaticValueProvider<WebDavUploadService.WebDavData>(new WebDavUploadService.WebDavData()), null)),
            dialogs, fileFormats, new ExportSettingsService(new StaticValueProvider<ExportSettingsService.Data>(new ExportSettingsService.Data())));

        [Fact]
        public async Task AutomaticExportFileIsChosenAndItsFormatFollowsTheOfferedFormats()
        {
            var automaticExport = new AutomaticExportService(Persistent<AutomaticExportService.Data>(), null, Folder);
            var page = ExportPage(automaticExport);
            // With encryption on, the one dialog shown offers only encrypted XML, and the name it
            // answers with, taken from File, becomes the export file.
            automaticExport.EncryptExportFile = true;
            dialogs.File = Path.Combine(Folder, "daily.xmlz");

            await page.OpenFileCommand.Execute();

            Assert.Equal(".xmlz Export.xmlz Encrypted XML files (*.xmlz)|*.xmlz", dialogs.Shown.Single());
            Assert.Equal(dialogs.File, automaticExport.ExportFilename);

            // Formats hidden in the file formats dialog are no longer offered, and the automatic
            // export moves to the first one left; at least one must stay.
            await ConfigureFileFormats(page, FileFormat.Xml);
            Assert.Equal(new[] { FileFormat.HiTrack }, page.SupportedExportFormats);
            // The name keeps its stem and its encryption: daily.xmlz becomes daily.txtz, the
            // encrypted HiTrack extension.
            Assert.Equal(Path.Combine(Folder, "daily.txtz"), automaticExport.ExportFilename);
            // Hiding both formats would leave nothing to export, so the dialog stays open with an
            // error and the page still offers only HiTrack.
            Assert.NotEmpty(await ConfigureFileFormats(page, FileFormat.HiTrack, FileFormat.Xml));
            Assert.Equal(new[] { FileFormat.HiTrack }, page.SupportedExportFormats);
            await ConfigureFileFormats(page);
            Assert.Equal(new[] { FileFormat.Xml, FileFormat.HiTrack }, page.SupportedExportFormats);
            // Showing Xml again does not move the automatic export back; it stays on HiTrack.
            Assert.Equal(FileFormat.HiTrack, automaticExport.SelectedExportFormat);
        }

        /// <summary>
        /// Opens the file formats dialog from the export page, leaves only the given formats
        /// hidden and saves; gives the dialog's error when it does not close.
        /// </summary>
        private async Task<string> ConfigureFileFormats(ExportViewModel page, params FileFormat[] hidden)
        {
            // Built on the page's fileFormats, so what it saves is what the page offers
            // afterwards.
            var dialog = new ConfigureFileFormatsViewModel(fileFormats);
            var closed = false;
            // Set only when the save is accepted; a rejected save leaves the dialog open with its
            // ErrorMessage filled.
            dialog.RequestClose = () => closed = true;
            // The page's ConfigureFileFormatsCommand reaches the dialog only through this
            // delegate, which acts as the user: it opens the dialog with the parameters the page
            // passed, ticks the formats and saves, all before the command returns.
            dialogs.Dialog = (name, parameters) =>
            {
                dialog.OnNavigatedTo(Context(parameters));
                dialog.FileFormatOptions.ToList().ForEach(o => o.IsVisible = !hidden.Contains(o.Format));
                dialog.SaveCommand.Execute();
                // No parameters go back to the page.
                return Task.FromResult<NavigationParameters>(null);
            };

            await page.ConfigureFileFormatsCommand.Execute();
            return closed ? string.Empty : dialog.ErrorMessage;
        }

        /// <summary>
        /// The settings of the exporting program hold a facility, the ethnicity field mandatory
        /// and the login enabled.
        /// </summary>
        private static ConfigurationLists Settings(params Facility[] facilities)
        {
            // Whether any facility is passed switches both login and the mandatory Ethnicity
            // field. Settings() with none is therefore an import target where both are off, and
            // the import can be seen turning them on.
            return new ConfigurationLists(new DeviceOptionsService(new StaticValueProvider<DeviceOptions>(new DeviceOptions { LoginEnabled = facilities.Any() })),
                List(new PatientField { Field = PatientFieldEnum.Ethnicity, IsMandatory = facilities.Any() }), List<PatientDetailField>(), List<Screener>(), List(facilities), List<PhysicianDescription>(),
                List<RiskFactorDescription>(), List<EthnicityDescription>(), List<LanguageDescription>(), List<InsuranceDescription>(),
                List<RaceDescription>(), List<NurseryTypeDescription>(), List<EducationLevelDescription>(), List<RelationshipDescription>());
        }

        [Fact]
        public async Task SettingsChosenInTheExportDialogAreImportedBack()
        {
            var exportDialog = new ExportSettingsViewModel(dialogs, new ConfigurationExportService(Settings(new Facility { Code = "N1", Text = "North" })));
            exportDialog.RequestClose = () => { };
            exportDialog.OnNavigatedTo(Context());
            // Patient detail fields, and every list but Facility, are left out of the export.
            exportDialog.ArePatientDetailFieldsSelected = false;
            exportDialog.AreAllConfigurationListsSelected = false;
            exportDialog.ConfigurationItems.Single(c => c.Configuration == Configuration.Facility).IsSelected = true;
            // Null is the mixed state of the select-all box: some lists are chosen, but not all.
            Assert.Null(exportDialog.AreAllConfigurationListsSelected);
            dialogs.File = Path.Combine(Folder, "Settings.hsim");
            await exportDialog.ExportCommand.Execute();

            // An empty target: login off, Ethnicity optional, no facility.
            var target = Settings();
            var importDialog = new ImportSettingsViewModel(new ConfigurationImportService(target));
            importDialog.RequestClose = () => { };
            importDialog.OnNavigatedTo(Context(new NavigationParameters { { "FileName", dialogs.File } }));
            // The import dialog ticks only what the file holds: device settings and patient fields
            // yes, and patient detail fields no, as they were left out on export.
            Assert.Equal(new[] { true, true, false }, new[] { importDialog.AreDeviceSettingsSelected, importDialog.ArePatientFieldsSelected, importDialog.ArePatientDetailFieldsSelected });
            Assert.Equal(Configuration.Facility, importDialog.ConfigurationItems.Single(c => c.IsSelected).Configuration);
            await importDialog.ImportCommand.Execute();

            var result = new ImportSettingsResultViewModel();
            // The result page is navigated to with the import dialog's Result as its parameters.
            result.OnNavigatedTo(Context(importDialog.Result));
            // One entry for each part imported, each counting a single item: the options record,
            // the Ethnicity field and facility N1.
            Assert.Equal(new[] { "DeviceSettings:1", "PatientFields:1", "Facility:1" }, result.ImportResults.Select(e => $"{e.Name}:{e.ImportedCount}"));
            var imported = target.Read(true, true, false, new[] { Configuration.Facility });
            Assert.True(imported.DeviceOptions.LoginEnabled);
            Assert.True(imported.PatientFields.Single().IsMandatory);
            Assert.Equal("N1 North", string.Join(";", imported.Facility.Select(f => $"{f.Code} {f.Text}")));
        }

        [Fact]
        public async Task AFileIsUploadedByHandOnlyOnceTheUploadIsConfigured()
        {
            var page = ExportPage();
            dialogs.File = Path.Combine(Folder, "tests.xmlz");
            await page.UploadFileCommand.Execute();
            // With the FTP settings still empty, the upload command shows no dialog at all.
            Assert.Empty(dialogs.Shown);

            ftp.Address = "127.0.0.1";
            ftp.Username = "screening";
            ftp.Password = "secret";
            ftp.SupportedExportFormats = new[] { FileFormat.Xml, FileFormat.HiTrack };
            // Both lists each offered format plain and encrypted, so two formats give the four
            // filters of the open dialog; the upload of the file chosen there follows.
            ftp.EncryptedFileHandling = EncryptedFileHandling.Both;
            await page.UploadFileCommand.Execute();

            Assert.Equal(new[]
            {
                "XML files (*.xml)|*.xml|Encrypted XML files (*.xmlz)|*.xmlz|HiTrack files (*.txt)|*.txt|Encrypted HiTrack files (*.txtz)|*.txtz",
                "upload " + dialogs.File
            }, dialogs.Shown);
        }

        [Fact]
        public async Task UpdateCheckByHandOffersTheNewerReleaseAndStartsItsDownloadedFile()
        {
            using (new ProgramDataFiles(ProgramDataFiles.SettingsFile))
            {
                // One major version above the running assembly, so 2.5 gives 3.0 and the published
                // release counts as newer.
                var version = new Version(ApplicationInfo.AssemblyVersion.Major + 1, 0);
                Release(ApplicationInfo.ProductName, version, "installer");
                var updates = new AutomaticUpdateService(new JsonSerializer<AutomaticUpdateService.Data>(new CryptedFile(Path.Combine(Folder, "updateinfo"))), new AutoUpdateService(), new NotificationService());
                string started = null;
                // Start receives the downloaded file instead of launching it, so the test can read
                // its content.
                updates.Start = file => started = file;
                var about = new AboutViewModel(dialogs, new LocalSettingsService(new StaticValueProvider<LocalSettings>(new LocalSettings())), updates);
                var changed = new List<string>();
                // Records the order of property changes for the last assertion.
                about.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

                about.OnNavigatedTo(Context());
                await about.CheckForUpdatesCommand.Execute();

                Assert.True(about.HasSearchedManually);
                Assert.Equal($"update {version}: Fixes", dialogs.Shown.Single());
                Assert.Equal("installer", System.IO.File.ReadAllText(started));
                // Removes the folder the update was downloaded into.
                Directory.Delete(Path.GetDirectoryName(started), true);
                // HasSearchedManually is the last property the manual check changes.
                Assert.Equal(nameof(AboutViewModel.HasSearchedManually), changed.Last());
            }
        }
    }
}

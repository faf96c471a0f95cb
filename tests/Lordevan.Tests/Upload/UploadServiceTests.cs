/*
 * Tests the upload services over the test adapter: FTP and WebDAV settings are stored under one
 * key each, and each upload is logged through the adapter. A provider built later by
 * CreateProvider reads what an earlier one stored, which is how persistence is checked. Uploads go
 * to the local FTP server, and log entries are read back per target, one to a page.
 */
using System.IO;
using System.Threading.Tasks;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Upload;
using Xunit;

namespace Lordevan.Tests.Upload
{
    /// <summary>
    /// The upload services as the Bootstrapper registers them: settings in the host platform's
    /// encrypted settings, uploads logged in its database log.
    /// </summary>
    public class UploadServiceTests : StoreTests
    {
        /// <summary>
        /// A new logging service per access over the same adapter, so it reads what the services
        /// logged.
        /// </summary>
        private UploadLoggingService Log => new UploadLoggingService(new DbLog(Adapter), Adapter);

        /// <summary>
        /// Each call builds services that restore their settings from the adapter, so a second
        /// provider shows what the first stored.
        /// </summary>
        private UploadServiceProvider CreateProvider() => new UploadServiceProvider(
            new FtpUploadService(new EncryptedSettingsRepository<FtpUploadService.FtpData>(Adapter, "FtpUploadSettings"), Log),
            new WebDavUploadService(new EncryptedSettingsRepository<WebDavUploadService.WebDavData>(Adapter, "WebDavUploadSettings"), Log));

        private string NewExport()
        {
            // Same path each time, so a new export overwrites the last.
            var file = Path.Combine(Folder, "export.xml");
            File.WriteAllText(file, "<Tests />");
            return file;
        }

        [Fact]
        public async Task UploadIsNamedAsConfiguredLoggedAndTheFileDeletedAfterwards()
        {
            using (var server = new FtpTestServer())
            {
                // Get returns the FTP service, the target chosen when none is stored.
                var service = CreateProvider().Get();
                service.Address = server.Address;
                service.Username = "anonymous";
                service.Password = "screening@example.org";
                service.UploadPath = "exports/daily";
                // The upload adds the .xml extension, so the file lands at
                // exports/daily/tests.xml.
                service.FileName = "tests";
                service.AfterSuccessfulUploadAction = UploadedFileAction.DeleteFile;

                var export = NewExport();
                Assert.True((await service.UploadFileAsync(export)).Success);
                Assert.Equal("<Tests />", File.ReadAllText(Path.Combine(server.Root, "exports", "daily", "tests.xml")));
                Assert.False(File.Exists(export));

                // Only anonymous may log on, so this upload fails and the export is kept.
                service.Username = "someone";
                export = NewExport();
                Assert.False((await service.UploadFileAsync(export)).Success);
                Assert.True(File.Exists(export));

                // Newest first, counted and paged by target.
                var older = Assert.Single(Log.GetUploadLogs(UploadTarget.FtpServer, 1, 1));
                var newer = Assert.Single(Log.GetUploadLogs(UploadTarget.FtpServer, 0, 1));
                // With one entry per page, position 1 holds the first upload, a success logged
                // with its remote path, and position 0 the later failure.
                Assert.Equal(("exports/daily/tests.xml", true, false), (older.FileName, older.IsSuccessful, newer.IsSuccessful));
                Assert.NotNull(newer.Message);
                // Counts are per target: two FTP entries and none for WebDAV.
                Assert.Equal((2, 0), (Log.GetUploadLogCount(UploadTarget.FtpServer), Log.GetUploadLogCount(UploadTarget.WebDav)));
            }
        }

        [Fact]
        public void SettingsAndTheChosenTargetAreStored()
        {
            var provider = CreateProvider();
            ((FtpUploadService)provider.Get()).UsePassiveMode = false;
            // Each setter stores at once; no save call follows.
            provider.Target = UploadTarget.WebDav;
            provider.Get().Address = "https://dav.example.org/exports";

            provider = CreateProvider();
            Assert.Equal(UploadTarget.WebDav, provider.Target);
            Assert.Equal("https://dav.example.org/exports", provider.Get().Address);
            // The target is stored too, so it must be switched back for the next provider's Get to
            // return the FTP service.
            provider.Target = UploadTarget.FtpServer;
            Assert.False(((FtpUploadService)CreateProvider().Get()).UsePassiveMode);
        }

        [Fact]
        public void ManualUploadNeedsTheSettingsTheFormatAndAnAcceptedEncryption()
        {
            // No address or credentials yet, so a supported format alone is not enough.
            var service = CreateProvider().Get();
            service.SupportedExportFormats = new[] { FileFormat.HiTrack };
            Assert.False(service.ValidateManualUploadConditions(FileFormat.HiTrack, false));

            service.Address = "ftp.example.org";
            service.Username = "screening";
            service.Password = "secret";
            Assert.True(service.ValidateManualUploadConditions(FileFormat.HiTrack, false));
            Assert.False(service.ValidateManualUploadConditions(FileFormat.Xml, false));
            // With the default handling an encrypted file is refused.
            Assert.False(service.ValidateManualUploadConditions(FileFormat.HiTrack, true));

            // Now only encrypted files pass.
            service.EncryptedFileHandling = EncryptedFileHandling.EncryptedFilesOnly;
            Assert.True(service.ValidateManualUploadConditions(FileFormat.HiTrack, true));
            Assert.False(service.ValidateManualUploadConditions(FileFormat.HiTrack, false));

            service.EncryptedFileHandling = EncryptedFileHandling.Both;
            Assert.True(service.ValidateManualUploadConditions(FileFormat.HiTrack, true));
            Assert.True(service.ValidateManualUploadConditions(FileFormat.HiTrack, false));
        }
    }
}

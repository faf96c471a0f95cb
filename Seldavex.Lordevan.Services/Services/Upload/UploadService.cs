/*
 * Holds one target's upload settings, restored at construction and written back by every setter
 * through Store, and uploads in a fixed order: build the remote name, ensure the directory,
 * upload, log, then apply the after-upload action only on success. Subclasses supply the target
 * and a client, created anew per upload so it sees the current settings.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// The settings and upload shared by the targets; a target adds its data and its client.
    /// </summary>
    public abstract class UploadService<TData> : IUploadService where TData : UploadServiceData, new()
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UploadService<TData>));

        private readonly IPersistent<TData> persistent;
        private readonly IUploadLoggingService uploadLoggingService;

        protected UploadService(IPersistent<TData> persistent, IUploadLoggingService uploadLoggingService)
        {
            this.persistent = persistent;
            this.uploadLoggingService = uploadLoggingService;
            try
            {
                Data = persistent.Restore() ?? new TData();
            }
            catch (PersistentFailedException)
            {
                Data = new TData();
            }
        }

        public abstract UploadTarget UploadTarget { get; }

        public string Address { get => Data.Address; set { Data.Address = value; Store(); } }

        public string Username { get => Data.Username; set { Data.Username = value; Store(); } }

        public string Password { get => Data.Password; set { Data.Password = value; Store(); } }

        public string UploadPath { get => Data.UploadPath; set { Data.UploadPath = value; Store(); } }

        public string FileName { get => Data.FileName; set { Data.FileName = value; Store(); } }

        public bool AppendDateTime { get => Data.AppendDateTime; set { Data.AppendDateTime = value; Store(); } }

        public bool UseDefaultFormat { get => Data.UseDefaultFormat; set { Data.UseDefaultFormat = value; Store(); } }

        public string DateTimeFormat { get => Data.DateTimeFormat; set { Data.DateTimeFormat = value; Store(); } }

        public EncryptedFileHandling EncryptedFileHandling { get => Data.EncryptedFileHandling; set { Data.EncryptedFileHandling = value; Store(); } }

        public FileFormat[] SupportedExportFormats { get => Data.SupportedExportFormats; set { Data.SupportedExportFormats = value; Store(); } }

        public UploadedFileAction AfterSuccessfulUploadAction { get => Data.AfterSuccessfulUploadAction; set { Data.AfterSuccessfulUploadAction = value; Store(); } }

        /// <summary>
        /// Only these three are required; an empty UploadPath or FileName is allowed.
        /// </summary>
        public bool IsConfigured => !string.IsNullOrEmpty(Address) && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);

        internal bool IsSelected { get => Data.IsSelected; set { Data.IsSelected = value; Store(); } }

        protected TData Data { get; }

        public bool ValidateManualUploadConditions(FileFormat format, bool isEncrypted)
        {
            // With EncryptedFilesOnly only encrypted files pass, with NotEncryptedFiles only plain
            // ones, with Both either; a null format list rejects every file.
            return IsConfigured
                   && SupportedExportFormats?.Contains(format) == true
                   && (EncryptedFileHandling == EncryptedFileHandling.Both
                       || isEncrypted == (EncryptedFileHandling == EncryptedFileHandling.EncryptedFilesOnly));
        }

        public async Task<Result> UploadFileAsync(string file)
        {
            var name = string.IsNullOrEmpty(FileName) ? Path.GetFileNameWithoutExtension(file) : FileName;
            if (AppendDateTime)
            {
                name += "_" + DateTime.Now.ToString(DateTimeFormat, CultureInfo.CurrentCulture);
            }

            // Example: for a local file run.csv with no FileName, AppendDateTime on and UploadPath
            // data/, the remote file is data/run_ followed by the time in DateTimeFormat, then
            // .csv.
            var remoteFile = string.IsNullOrEmpty(UploadPath)
                ? name + Path.GetExtension(file)
                : $"{UploadPath.TrimEnd('/', '\\')}/{name}{Path.GetExtension(file)}";

            var client = CreateClient();
            // Without an upload path the directory step is skipped and counts as success; a failed
            // directory step skips the upload but is still logged.
            var result = string.IsNullOrEmpty(UploadPath) ? Result.Ok() : await client.TryEnsureDirectoryExistsAsync(UploadPath);
            if (result.Success)
            {
                result = await client.UploadFileAsync(file, remoteFile);
            }

            // Every attempt is logged; the message is null on success.
            uploadLoggingService.Log(UploadTarget, remoteFile, result.Success, result.Exception?.Message);
            if (result.Success)
            {
                // The local file is deleted or moved only after the server reported success and
                // the attempt was logged.
                ApplyAfterSuccessfulUploadAction(file);
            }

            return result;
        }

        protected abstract IUploadClient CreateClient();

        private void ApplyAfterSuccessfulUploadAction(string file)
        {
            // KeepFile, like any other value, leaves the file where it is.
            switch (AfterSuccessfulUploadAction)
            {
                case UploadedFileAction.DeleteFile:
                    System.IO.File.Delete(file);
                    break;
                case UploadedFileAction.MoveFile:
                    // Moved into the folder "Uploaded" beside it, replacing an earlier file there.
                    var directory = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), "Uploaded"));
                    var target = Path.Combine(directory.FullName, Path.GetFileName(file));
                    // File.Delete does nothing when the target is absent, so the first move does
                    // not fail.
                    System.IO.File.Delete(target);
                    System.IO.File.Move(file, target);
                    break;
            }
        }

        /// <summary>
        /// On a failed store the error is logged and the settings in memory stay changed, differing
        /// from the stored ones until a later store succeeds.
        /// </summary>
        protected void Store()
        {
            try
            {
                persistent.Store(Data);
            }
            catch (PersistentFailedException e)
            {
                Log.Error(e);
            }
        }
    }
}

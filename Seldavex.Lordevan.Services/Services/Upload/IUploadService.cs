using System.Threading.Tasks;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// The settings of one upload target and the upload to it; every setter stores the settings.
    /// </summary>
    public interface IUploadService
    {
        UploadTarget UploadTarget { get; }

        string Address { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        /// <summary>
        /// The remote directory; empty for the one the server starts in.
        /// </summary>
        string UploadPath { get; set; }

        /// <summary>
        /// The remote file name without extension; empty keeps the local name.
        /// </summary>
        string FileName { get; set; }

        bool AppendDateTime { get; set; }

        bool UseDefaultFormat { get; set; }

        string DateTimeFormat { get; set; }

        EncryptedFileHandling EncryptedFileHandling { get; set; }

        FileFormat[] SupportedExportFormats { get; set; }

        UploadedFileAction AfterSuccessfulUploadAction { get; set; }

        /// <summary>
        /// True when address, username and password are all given.
        /// </summary>
        bool IsConfigured { get; }

        /// <summary>
        /// True when the service is configured and takes an export file of this format and
        /// encryption.
        /// </summary>
        bool ValidateManualUploadConditions(FileFormat format, bool isEncrypted);

        /// <summary>
        /// Uploads the file under the configured name, logs the upload and, once it succeeded,
        /// keeps, deletes or moves the local file.
        /// </summary>
        Task<Result> UploadFileAsync(string file);
    }
}

using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// The stored settings every upload target has.
    /// </summary>
    public class UploadServiceData
    {
        public string Address { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string UploadPath { get; set; }

        public string FileName { get; set; }

        public bool AppendDateTime { get; set; }

        public bool UseDefaultFormat { get; set; } = true;

        public string DateTimeFormat { get; set; } = "yyyyMMddHHmmss";

        public EncryptedFileHandling EncryptedFileHandling { get; set; }

        public FileFormat[] SupportedExportFormats { get; set; } = new FileFormat[0];

        public UploadedFileAction AfterSuccessfulUploadAction { get; set; }

        /// <summary>
        /// Whether this is the target uploads go to.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}

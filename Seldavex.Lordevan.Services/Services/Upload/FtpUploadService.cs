/*
 * Adds FTP's SSL and passive-mode settings to the shared upload settings and builds a fresh
 * FtpClient from the current values for each upload, so a changed setting applies to the next
 * upload.
 */
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Uploads to an FTP server.
    /// </summary>
    public class FtpUploadService : UploadService<FtpUploadService.FtpData>
    {
        public FtpUploadService(IPersistent<FtpData> persistent, IUploadLoggingService uploadLoggingService)
            : base(persistent, uploadLoggingService)
        {
        }

        public override UploadTarget UploadTarget => UploadTarget.FtpServer;

        public bool UseSsl { get => Data.UseSsl; set { Data.UseSsl = value; Store(); } }

        public bool UsePassiveMode { get => Data.UsePassiveMode; set { Data.UsePassiveMode = value; Store(); } }

        protected override IUploadClient CreateClient() => new FtpClient(Address, Username, Password, UseSsl, UsePassiveMode);

        public class FtpData : UploadServiceData
        {
            public bool UseSsl { get; set; }

            /// <summary>
            /// New or unrestored settings start in passive mode with SSL off.
            /// </summary>
            public bool UsePassiveMode { get; set; } = true;
        }
    }
}

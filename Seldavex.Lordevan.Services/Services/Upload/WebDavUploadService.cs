/*
 * Binds the shared upload settings to the WebDAV target and builds a WebDavClient from the current
 * address and credentials for each upload; WebDAV adds no settings of its own.
 */
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Uploads to a WebDAV server.
    /// </summary>
    public class WebDavUploadService : UploadService<WebDavUploadService.WebDavData>
    {
        public WebDavUploadService(IPersistent<WebDavData> persistent, IUploadLoggingService uploadLoggingService)
            : base(persistent, uploadLoggingService)
        {
        }

        public override UploadTarget UploadTarget => UploadTarget.WebDav;

        protected override IUploadClient CreateClient() => new WebDavClient(Address, Username, Password);

        public class WebDavData : UploadServiceData
        {
        }
    }
}

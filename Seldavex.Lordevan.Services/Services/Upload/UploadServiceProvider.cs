using Prism.Mvvm;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Hands out the upload service of the selected target; the selection is stored with the
    /// targets' settings.
    /// </summary>
    public class UploadServiceProvider : BindableBase
    {
        private readonly FtpUploadService ftpUploadService;
        private readonly WebDavUploadService webDavUploadService;

        public UploadServiceProvider(FtpUploadService ftpUploadService, WebDavUploadService webDavUploadService)
        {
            this.ftpUploadService = ftpUploadService;
            this.webDavUploadService = webDavUploadService;
        }

        /// <summary>
        /// FTP unless WebDAV was selected.
        /// </summary>
        public UploadTarget Target
        {
            get => webDavUploadService.IsSelected ? UploadTarget.WebDav : UploadTarget.FtpServer;
            set
            {
                webDavUploadService.IsSelected = value == UploadTarget.WebDav;
                ftpUploadService.IsSelected = value == UploadTarget.FtpServer;
                RaiseChanges();
            }
        }

        /// <summary>
        /// The selected target's service, for binding.
        /// </summary>
        public IUploadService Service => Get();

        public IUploadService Get() => Target == UploadTarget.WebDav ? (IUploadService)webDavUploadService : ftpUploadService;

        /// <summary>
        /// Tells bindings that the target or its settings changed.
        /// </summary>
        public void RaiseChanges() => OnPropertyChanged(string.Empty);
    }
}

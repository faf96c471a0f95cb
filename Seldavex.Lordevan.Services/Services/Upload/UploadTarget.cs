namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Where exported files are uploaded to; each target has its own upload service and settings.
    /// </summary>
    public enum UploadTarget
    {
        FtpServer,
        WebDav
    }
}

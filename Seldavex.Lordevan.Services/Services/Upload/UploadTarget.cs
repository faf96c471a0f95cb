namespace Seldavex.Lordevan.Services.Upload
{
    public enum UploadTarget
    {
        Ftp,
        WebDav
    }
}

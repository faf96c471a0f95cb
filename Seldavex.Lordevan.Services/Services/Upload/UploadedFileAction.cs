namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// What happens to the local file after it was uploaded.
    /// </summary>
    public enum UploadedFileAction
    {
        KeepFile,
        DeleteFile,
        MoveFile
    }
}

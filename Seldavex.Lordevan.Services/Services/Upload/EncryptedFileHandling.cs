namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Which export files an upload service accepts: plain ones, encrypted ones or both.
    /// </summary>
    public enum EncryptedFileHandling
    {
        NotEncryptedFiles,
        Both,
        EncryptedFilesOnly
    }
}

using System.Threading.Tasks;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Talks to one upload server. No call throws: a failure comes back as a result with its
    /// exception.
    /// </summary>
    public interface IUploadClient
    {
        /// <summary>
        /// Connects and logs on, then disconnects.
        /// </summary>
        Task<Result> ConnectAsync();

        /// <summary>
        /// Creates the directory, with every missing parent, unless it exists.
        /// </summary>
        Task<Result> TryEnsureDirectoryExistsAsync(string path);

        /// <summary>
        /// Uploads the local file to the remote path, replacing a file that is there.
        /// </summary>
        Task<Result> UploadFileAsync(string localFile, string remoteFile);
    }
}

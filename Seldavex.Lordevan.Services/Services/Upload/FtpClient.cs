/*
 * Runs each FTP operation in its own short-lived session: RunAsync parses the address, connects
 * with the credentials and the SSL and passive-mode choices fixed in the constructor, runs the
 * given action, disconnects, and turns any exception into an error Result. The three public
 * operations differ only in the action they hand to RunAsync, so no connection outlives a call.
 */
using System;
using System.Threading.Tasks;
using FluentFTP;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Uploads to an FTP server (FTPS with explicit TLS when SSL is on), one connection per call.
    /// </summary>
    public class FtpClient : IUploadClient
    {
        /// <summary>
        /// Fallback for a URI whose scheme has no known default port, where Uri.Port is -1.
        /// </summary>
        private const int DefaultPort = 21;

        private readonly string address;
        private readonly string username;
        private readonly string password;
        private readonly bool useSsl;
        private readonly bool usePassiveMode;

        /// <param name="address">Host name, optionally as ftp://host:port.</param>
        public FtpClient(string address, string username, string password, bool useSsl, bool usePassiveMode)
        {
            this.address = address;
            this.username = username;
            this.password = password;
            this.useSsl = useSsl;
            this.usePassiveMode = usePassiveMode;
        }

        /// <summary>
        /// Connecting and disconnecting is the whole test, so the action does nothing.
        /// </summary>
        public Task<Result> ConnectAsync() => RunAsync(client => Task.CompletedTask);

        public Task<Result> TryEnsureDirectoryExistsAsync(string path) => RunAsync(client => client.CreateDirectory(path));

        public Task<Result> UploadFileAsync(string localFile, string remoteFile) => RunAsync(async client =>
        {
            // The upload overwrites an existing remote file and creates missing remote directories
            // (the last argument); a Failed status becomes an exception so that RunAsync reports
            // it as an error Result.
            if (await client.UploadFile(localFile, remoteFile, FtpRemoteExists.Overwrite, true) == FtpStatus.Failed)
            {
                throw new InvalidOperationException($"Upload of {localFile} to {remoteFile} failed.");
            }
        });

        private async Task<Result> RunAsync(Func<AsyncFtpClient, Task> action)
        {
            try
            {
                var uri = new Uri(address.Contains("://") ? address : "ftp://" + address);
                using (var client = new AsyncFtpClient(uri.Host, username, password, uri.Port > 0 ? uri.Port : DefaultPort))
                {
                    client.Config.EncryptionMode = useSsl ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
                    client.Config.DataConnectionType = usePassiveMode ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
                    await client.Connect();
                    await action(client);
                    await client.Disconnect();
                }

                return Result.Ok();
            }
            catch (Exception e)
            {
                // A bad address, a refused logon or a failed transfer all end here, so no call
                // throws.
                return Result.Error(e);
            }
        }
    }
}

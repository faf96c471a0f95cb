/*
 * Sends WebDAV requests through a new HttpClient per call whose base address ends in exactly one
 * slash, so relative paths resolve beneath it. RunAsync adds basic authentication and turns any
 * exception, including a failure status, into an error Result. Directories are ensured level by
 * level with PROPFIND and MKCOL; files go up with PUT.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Upload
{
    /// <summary>
    /// Uploads to a WebDAV server over HTTP(S) with basic authentication; paths are relative to
    /// the address.
    /// </summary>
    public class WebDavClient : IUploadClient
    {
        private static readonly HttpMethod PropFind = new HttpMethod("PROPFIND");
        private static readonly HttpMethod MakeCollection = new HttpMethod("MKCOL");

        private readonly string address;
        private readonly string username;
        private readonly string password;

        public WebDavClient(string address, string username, string password)
        {
            this.address = address;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// The empty path targets the base address itself, so success proves address and
        /// credentials work.
        /// </summary>
        public Task<Result> ConnectAsync() => RunAsync(async client => (await SendAsync(client, PropFind, string.Empty)).EnsureSuccessStatusCode());

        public Task<Result> TryEnsureDirectoryExistsAsync(string path) => RunAsync(async client =>
        {
            var directory = string.Empty;
            // Example: a/b c sends PROPFIND for a/ then a/b%20c/, creating each with MKCOL on 404;
            // any other failure status stops the loop.
            foreach (var segment in path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                directory += Uri.EscapeDataString(segment) + "/";
                var response = await SendAsync(client, PropFind, directory);
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    response = await SendAsync(client, MakeCollection, directory);
                }

                response.EnsureSuccessStatusCode();
            }
        });

        public Task<Result> UploadFileAsync(string localFile, string remoteFile) => RunAsync(async client =>
        {
            using (var stream = System.IO.File.OpenRead(localFile))
            {
                // Each segment is escaped on its own so slashes stay separators; the leading slash
                // is trimmed so the path stays relative to the base address rather than replacing
                // its path.
                var path = string.Join("/", Array.ConvertAll(remoteFile.Split('/', '\\'), Uri.EscapeDataString)).TrimStart('/');
                (await SendAsync(client, HttpMethod.Put, path, new StreamContent(stream))).EnsureSuccessStatusCode();
            }
        });

        private static Task<HttpResponseMessage> SendAsync(HttpClient client, HttpMethod method, string path, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            if (method == PropFind)
            {
                // Depth 0 asks about the resource alone, not its members, which is enough to learn
                // whether it exists.
                request.Headers.Add("Depth", "0");
            }

            return client.SendAsync(request);
        }

        private async Task<Result> RunAsync(Func<HttpClient, Task> action)
        {
            try
            {
                // Without the trailing slash the base address's last segment would be dropped when
                // relative paths resolve.
                using (var client = new HttpClient { BaseAddress = new Uri(address.TrimEnd('/') + "/") })
                {
                    var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                    await action(client);
                }

                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Error(e);
            }
        }
    }
}

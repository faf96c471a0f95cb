/*
 * Provides local FTP and WebDAV servers for upload tests, each on a free loopback port and storing
 * files under its own new temporary folder. TestServer picks the port and owns the folder, which
 * its Dispose deletes after the subclass has stopped its server. FtpTestServer hosts a library FTP
 * server with anonymous logon, while WebDavTestServer answers only the requests the upload client
 * sends, from a background loop over an HttpListener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace Lordevan.Tests.Upload
{
    /// <summary>
    /// Servers on 127.0.0.1 that store what is uploaded under <see cref="Root" />.
    /// </summary>
    internal abstract class TestServer : IDisposable
    {
        /// <summary>
        /// A new temporary folder per server instance.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory().FullName;

        public abstract string Address { get; }

        protected static int FreePort()
        {
            // Port 0 lets the operating system pick a free port; the listener stops at once so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public virtual void Dispose() => Directory.Delete(Root, true);
    }

    /// <summary>
    /// An FTP server that lets in the user "anonymous" with any password.
    /// </summary>
    internal sealed class FtpTestServer : TestServer
    {
        /// <summary>
        /// Set before the constructor body runs, so the options below read the chosen port.
        /// </summary>
        private readonly int port = FreePort();
        private readonly ServiceProvider services;
        private readonly IFtpServerHost host;

        public FtpTestServer()
        {
            // The option lambdas read Root and port when the host is resolved, and both are set by
            // then.
            services = new ServiceCollection()
                .Configure<DotNetFileSystemOptions>(options => options.RootPath = Root)
                .Configure<FtpServerOptions>(options =>
                {
                    options.ServerAddress = "127.0.0.1";
                    options.Port = port;
                })
                .AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication())
                .BuildServiceProvider();
            host = services.GetRequiredService<IFtpServerHost>();
            // Blocks until the server is started, so a test can connect right after construction.
            host.StartAsync(CancellationToken.None).Wait();
        }

        public override string Address => $"ftp://127.0.0.1:{port}";

        public override void Dispose()
        {
            // Stops the server before the base class deletes the folder it serves.
            host.StopAsync(CancellationToken.None).Wait();
            services.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// A WebDAV server for the user "user" with the password "secret": PROPFIND, MKCOL and PUT.
    /// </summary>
    internal sealed class WebDavTestServer : TestServer
    {
        private readonly HttpListener listener = new HttpListener();

        public WebDavTestServer()
        {
            // HttpListener prefixes must end with a slash; requests under /dav/ map into Root.
            Address = $"http://127.0.0.1:{FreePort()}/dav/";
            listener.Prefixes.Add(Address);
            listener.Start();
            // Serves in the background, so the constructor returns while requests are awaited.
            Task.Run(ServeAsync);
        }

        public override string Address { get; }

        private async Task ServeAsync()
        {
            // The only accepted header: Basic with user:secret in Base64.
            var credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user:secret"));
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                var path = Path.Combine(Root, Uri.UnescapeDataString(request.Url.AbsolutePath.Substring("/dav/".Length)));
                var exists = Directory.Exists(path) || File.Exists(path);
                // Wrong or missing credentials get 401, whatever the method.
                if (request.Headers["Authorization"] != credentials)
                {
                    context.Response.StatusCode = 401;
                }
                else if (request.HttpMethod == "PROPFIND")
                {
                    // 207 with no body for an existing path, else 404.
                    context.Response.StatusCode = exists ? 207 : 404;
                }
                else if (request.HttpMethod == "MKCOL")
                {
                    // CreateDirectory also succeeds on an existing folder, so a repeated MKCOL
                    // still answers 201.
                    Directory.CreateDirectory(path);
                    context.Response.StatusCode = 201;
                }
                else if (request.HttpMethod == "PUT")
                {
                    // File.Create needs the parent folder, made by an earlier MKCOL.
                    using (var file = File.Create(path))
                    {
                        await request.InputStream.CopyToAsync(file);
                    }

                    context.Response.StatusCode = 201;
                }

                // Other methods fall through and keep the default status 200.
                context.Response.Close();
            }
        }

        public override void Dispose()
        {
            // Closing the listener ends the serving loop, as its pending GetContextAsync fails.
            listener.Close();
            base.Dispose();
        }
    }
}

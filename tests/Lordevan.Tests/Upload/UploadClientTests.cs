/*
 * Runs the FTP and WebDAV upload clients against the local test servers. Each must log on, create
 * a nested upload path on the server's disk and refuse wrong credentials with a reported
 * exception, and the WebDAV client must also upload a file.
 */
using System.IO;
using System.Threading.Tasks;
using Seldavex.Lordevan.Services.Upload;
using Xunit;

namespace Lordevan.Tests.Upload
{
    /// <summary>
    /// The connection test of the upload settings: log on, then make sure the upload path exists.
    /// </summary>
    public class UploadClientTests
    {
        private static async Task AssertConnectsAndCreates(IUploadClient client, string root)
        {
            Assert.True((await client.ConnectAsync()).Success);
            // A nested path, so both levels must be created.
            Assert.True((await client.TryEnsureDirectoryExistsAsync("exports/today")).Success);
            Assert.True(Directory.Exists(Path.Combine(root, "exports", "today")));
            // A second call on the now existing path must also succeed.
            Assert.True((await client.TryEnsureDirectoryExistsAsync("exports/today")).Success);
        }

        private static async Task AssertRefused(IUploadClient client)
        {
            // A failed logon comes back in the result, not as a thrown exception.
            var result = await client.ConnectAsync();

            Assert.False(result.Success);
            Assert.NotNull(result.Exception);
        }

        [Fact]
        public async Task FtpClientLogsOnAndCreatesTheUploadPath()
        {
            using (var server = new FtpTestServer())
            {
                await AssertConnectsAndCreates(new FtpClient(server.Address, "anonymous", "screening@example.org", false, true), server.Root);
                // The server admits only anonymous, so any other user is refused.
                await AssertRefused(new FtpClient(server.Address, "someone", "wrong", false, true));
            }
        }

        [Fact]
        public async Task WebDavClientLogsOnCreatesTheUploadPathAndUploads()
        {
            using (var server = new WebDavTestServer())
            {
                await AssertConnectsAndCreates(new WebDavClient(server.Address, "user", "secret"), server.Root);
                await AssertRefused(new WebDavClient(server.Address, "user", "wrong"));

                var file = Path.Combine(server.Root, "tests.xml");
                File.WriteAllText(file, "<Tests />");
                // The space in the name is escaped in the URL and unescaped by the server; the
                // folder exists from the earlier calls.
                Assert.True((await new WebDavClient(server.Address, "user", "secret").UploadFileAsync(file, "exports/today/tests 1.xml")).Success);
                Assert.Equal("<Tests />", File.ReadAllText(Path.Combine(server.Root, "exports", "today", "tests 1.xml")));
            }
        }
    }
}

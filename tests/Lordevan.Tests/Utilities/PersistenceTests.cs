/*
 * Checks persistence. Local settings are stored when changed and read back by a new service on the
 * same file. Three stores, XML, encrypted and JSON in a crypted file, must each restore what they
 * stored and throw PersistentFailedException for a missing or corrupt file.
 */
using System.Collections.Generic;
using System.IO;
using Seldavex.Lordevan.Utilities;
using Xunit;
using File = Seldavex.Lordevan.Utilities.File;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;

namespace Lordevan.Tests.Utilities
{
    public class PersistenceTests : TempFolderTests
    {
        [Fact]
        public void LocalSettingsAreStoredOnChangeAndRestoredAtTheNextStart()
        {
            // As the Bootstrapper registers the settings file.
            var first = new LocalSettingsService(Persistent<LocalSettings>("settings.xml"));
            // With no file yet, usage statistics start allowed.
            Assert.True(first.Settings.AllowUsageStatistics);

            // No explicit save: the change alone writes the file.
            first.Settings.AllowUsageStatistics = false;

            var next = new LocalSettingsService(Persistent<LocalSettings>("settings.xml"));
            Assert.False(next.Settings.AllowUsageStatistics);
        }

        [Theory]
        [InlineData("xml")]
        [InlineData("encrypted")]
        [InlineData("json in crypted file")]
        public void StoredValueIsRestoredAndAMissingOrCorruptFileFailsAsPersistentFailedException(string kind)
        {
            var path = Path.Combine(Folder, "data");
            // A new store on each call, so every Restore reads the file rather than a kept value.
            IPersistent<List<string>> Open() => kind == "xml" ? new XmlSerializer<List<string>>(new File(path, new FileAccess()))
                : kind == "encrypted" ? new Encryptor<List<string>>(new File(path, new FileAccess()))
                : (IPersistent<List<string>>)new JsonSerializer<List<string>>(new CryptedFile(path));

            Assert.Throws<PersistentFailedException>(() => Open().Restore());

            Open().Store(new List<string> { "a", "b" });
            Assert.Equal(new[] { "a", "b" }, Open().Restore());

            // Nine arbitrary bytes replace the stored value; System.IO.File is spelled out because
            // File here is the library type.
            System.IO.File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            Assert.Throws<PersistentFailedException>(() => Open().Restore());
        }
    }
}

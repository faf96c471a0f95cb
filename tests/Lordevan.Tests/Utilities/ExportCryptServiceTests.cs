using System;
using System.IO;
using System.Text;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Utilities
{
    public class ExportCryptServiceTests
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        private static string ReadAll(Stream stream) => new StreamReader(stream).ReadToEnd();

        [Fact]
        public void EncryptedExportIsReadBackWithItsFormatAndAppendedTo()
        {
            var file = Path.Combine(folder, "export.txtz");

            ExportCryptService.WriteText(file, "first", FileFormat.HiTrack, Encoding.UTF8, false);
            ExportCryptService.WriteText(file, " second", FileFormat.HiTrack, Encoding.UTF8, true);

            Assert.Equal("first second", ExportCryptService.Read(file, ReadAll));
            Assert.Equal(Tuple.Create(true, (FileFormat?)FileFormat.HiTrack), ExportCryptService.GetInformation(file));

            var plain = Path.Combine(folder, "export.txt");
            ExportCryptService.DecryptExportFile(file, plain);
            Assert.Equal("first second", System.IO.File.ReadAllText(plain));
        }

        [Fact]
        public void PlainFileIsNotTakenForAnEncryptedExport()
        {
            var file = Path.Combine(folder, "export.xml");
            System.IO.File.WriteAllText(file, "<Tests />");

            Assert.Equal(Tuple.Create(false, (FileFormat?)null), ExportCryptService.GetInformation(file));
            Assert.Null(ExportCryptService.Read(file, ReadAll));
        }
    }
}

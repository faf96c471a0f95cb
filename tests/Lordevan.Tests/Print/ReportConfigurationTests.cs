using System;
using System.IO;
using IA.Database.AtlasDatabase;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Services.Print;
using Xunit;

namespace Lordevan.Tests.Print
{
    [Collection("Atlas store file")]
    public class ReportConfigurationTests : IDisposable
    {
        public ReportConfigurationTests()
        {
            Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", Path.Combine(Directory.CreateTempSubdirectory().FullName, "Atlas.xml"));
            AtlasDatabase.Create("9d990f36-c0c1-4c82-bbf2-43013cf017e4");
        }

        public void Dispose() => Environment.SetEnvironmentVariable("ATLAS_DATA_FILE", null);

        /// <summary>
        /// As 003's Bootstrapper registers it, but without the logo: the logo is a WPF bitmap.
        /// </summary>
        private static ReportConfigurationService Create() => new ReportConfigurationService(
            new SettingsRepository<ReportConfigurationService.Data>(AtlasDatabase.Adapter, "ReportConfigurationServiceData"), null);

        [Fact]
        public void HeaderAndFormatSetOnThePrintTabAreStored()
        {
            var service = Create();
            Assert.Equal(ReportFormat.Basic, service.ReportFormat);

            service.HeaderText = "Newborn Hearing Screening, City Hospital";
            service.ReportFormat = ReportFormat.Detailed;

            service = Create();
            Assert.Equal("Newborn Hearing Screening, City Hospital", service.HeaderText);
            Assert.Equal(ReportFormat.Detailed, service.ReportFormat);
        }
    }
}

/*
 * Checks that the report header text and format set on one ReportConfigurationService are read
 * back by a second instance built over the same store and settings key, with no save call in
 * between.
 */
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Services.Print;
using Xunit;

namespace Lordevan.Tests.Print
{
    public class ReportConfigurationTests : StoreTests
    {
        /// <summary>
        /// As the Bootstrapper registers it, but without the logo: the logo is a WPF bitmap.
        /// </summary>
        private ReportConfigurationService Create() => new ReportConfigurationService(
            new SettingsRepository<ReportConfigurationService.Data>(Adapter, "ReportConfigurationServiceData"), null);

        [Fact]
        public void HeaderAndFormatSetOnThePrintTabAreStored()
        {
            var service = Create();
            // A fresh store starts with the Basic format.
            Assert.Equal(ReportFormat.Basic, service.ReportFormat);

            service.HeaderText = "Newborn Hearing Screening, City Hospital";
            service.ReportFormat = ReportFormat.Detailed;

            // Same repository key, so the values asserted below can only come from what the first
            // instance stored.
            service = Create();
            Assert.Equal("Newborn Hearing Screening, City Hospital", service.HeaderText);
            Assert.Equal(ReportFormat.Detailed, service.ReportFormat);
        }
    }
}

using System;
using System.ComponentModel;
using AtlasLicenseReader;
using Xunit;

namespace Lordevan.Tests.Licensing
{
    public class LicenseReaderTests
    {
        // The copy-protection stays in force here: reading a feature licence is refused before any
        // licence file is read, and a refused check is not waved through on the next request.
        [Fact]
        public void ReadingAFeatureLicenceIsRefused()
        {
            var error = Assert.Throws<TypeInitializationException>(() => new LicenseReader().GetLicenseFeatureInformation("feature"));
            Assert.IsType<LicenseException>(error.InnerException);

            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(FeatureInformation)));
        }
    }
}

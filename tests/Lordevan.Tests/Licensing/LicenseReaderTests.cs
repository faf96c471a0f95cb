using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using AtlasLicenseReader;
using Xunit;

namespace Lordevan.Tests.Licensing
{
    public class LicenseReaderTests
    {
        // The copy-protection stays in force here: reading a feature licence is refused before any
        // licence file is read, and a refused check is not waved through on the next request, nor on
        // one that arrives while another is pending.
        [Fact]
        public void ReadingAFeatureLicenceIsRefused()
        {
            var error = Assert.Throws<TypeInitializationException>(() => new LicenseReader().GetLicenseFeatureInformation("feature"));
            Assert.IsType<LicenseException>(error.InnerException);

            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(FeatureInformation)));

            var granted = 0;
            Parallel.For(0, 8, _ =>
            {
                for (var i = 0; i < 5000; i++)
                {
                    try
                    {
                        if (LicenseManager.IsValid(typeof(FeatureInformation))) Interlocked.Increment(ref granted);
                    }
                    catch (LicenseException)
                    {
                    }
                }
            });
            Assert.Equal(0, granted);
        }
    }
}

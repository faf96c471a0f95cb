using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Utilities
{
    public class ProtocolHashExtensionsTests
    {
        [Fact]
        public void SignedProtocolPassesTheCheckAndATamperedOneFails()
        {
            var signed = new byte[] { 10, 20, 30, 40 }.AsHashed();
            Assert.True(signed.ProtocolBytes().IsHashed(signed.HashBytes()));

            signed[1] ^= 0xFF;
            Assert.False(signed.ProtocolBytes().IsHashed(signed.HashBytes()));
            Assert.False(new byte[] { 10, 20, 30, 40 }.IsHashed(null));
        }
    }
}

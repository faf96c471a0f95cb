using System;
using System.Text;
using Seldavex.MB11.Parsers;
using Xunit;

namespace Lordevan.Tests.Parsers
{
    public class AbrDataParserTests
    {
        private static byte[] TestData(string stimulus) =>
            Encoding.UTF8.GetBytes($"<TestData><Protocol><StimulusType>{stimulus}</StimulusType></Protocol></TestData>");

        [Fact]
        public void OnlyClickStimulusTestsAreParsedAndBadXmlThrows()
        {
            Assert.NotNull(TestData("Click").ExtractTestData());
            Assert.Null(TestData("Chirp").ExtractTestData());
            Assert.Throws<InvalidOperationException>(() => Encoding.UTF8.GetBytes("<TestData><Protocol>").ExtractTestData());
        }
    }
}

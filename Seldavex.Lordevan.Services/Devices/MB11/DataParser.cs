using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.TestsParsing;
using Seldavex.MB11.Parsers;

namespace Seldavex.Lordevan.Devices.MB11
{
    /// <summary>
    /// Reads MB11 ABR records (the Tortuga test data XML). Only click stimuli are supported, so
    /// any other record gives null.
    /// </summary>
    public class DataParser : IDataParser
    {
        public DeviceFamily DeviceFamily => DeviceFamily.MB11;

        public TestDetails Parse(Test test)
        {
            var testData = test.RawData.ExtractTestData();
            return testData == null ? null : new TestDetails {ProtocolName = testData.Protocol.StimulusType.ToString()};
        }
    }
}

using System.IO;
using System.Xml.Serialization;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.TestsParsing;

namespace Seldavex.Lordevan.Devices.Eris
{
    /// <summary>
    /// Reads the result record of a test, which the device keeps as an XML document of the test
    /// details: outcome, protocol, named values and the result per frequency.
    /// </summary>
    public class DataParser : IDataParser
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TestDetails));

        public DataParser(DeviceFamily deviceFamily)
        {
            DeviceFamily = deviceFamily;
        }

        public DeviceFamily DeviceFamily { get; }

        public TestDetails Parse(Test test)
        {
            using (var stream = new MemoryStream(test.RawData))
            {
                return (TestDetails)Serializer.Deserialize(stream);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface;

namespace Seldavex.Lordevan.Services.TestsParsing
{
    /// <summary>
    /// Reads a test's raw data with the parser of the device family that recorded it.
    /// </summary>
    public class TestDataParserService
    {
        private readonly List<IDataParser> dataParsers;

        public TestDataParserService(IEnumerable<IDataParser> dataParsers)
        {
            this.dataParsers = dataParsers.ToList();
        }

        /// <summary>
        /// Empty details when no parser reads the test's family.
        /// </summary>
        public TestDetails Parse(Test test)
        {
            return dataParsers.FirstOrDefault(parser => parser.DeviceFamily == test.DeviceFamily)?.Parse(test) ?? new TestDetails();
        }
    }

    public static class TestDataParserExtensions
    {
        public static TestDetails ToTestDetails(this Test test, TestDataParserService testDataParserService) => testDataParserService.Parse(test);
    }
}

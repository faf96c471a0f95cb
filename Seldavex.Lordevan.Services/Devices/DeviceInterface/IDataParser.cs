using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.TestsParsing;

namespace Seldavex.Lordevan.Devices.DeviceInterface
{
    /// <summary>
    /// Reads the result record a device of one family stored in <see cref="Test.RawData" />.
    /// </summary>
    public interface IDataParser
    {
        /// <summary>
        /// The family whose tests this parser reads.
        /// </summary>
        DeviceFamily DeviceFamily { get; }

        /// <summary>
        /// The details of the test, read from its raw data.
        /// </summary>
        TestDetails Parse(Test test);
    }
}

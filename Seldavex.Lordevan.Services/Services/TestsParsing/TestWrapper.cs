using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Services.TestsParsing
{
    /// <summary>
    /// A test with its parsed details, as lists and reports show it.
    /// </summary>
    public class TestWrapper
    {
        public Test Test { get; set; }

        public TestDetails Details { get; set; }
    }
}

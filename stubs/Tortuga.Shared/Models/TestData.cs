// Stand-in for Tortuga.Shared.Models.TestData, the test record (XML) of the external Tortuga
// measurement program; only the members the MB11 parser reads.
namespace Tortuga.Shared.Models
{
    public class TestData
    {
        public TestProtocol Protocol { get; set; }
    }
}

// Stand-in for the protocol part of Tortuga.Shared.Models.TestData (external Tortuga
// measurement program).
using Tortuga.Shared.Enums;

namespace Tortuga.Shared.Models
{
    public class TestProtocol
    {
        public StimulusType StimulusType { get; set; }
    }
}

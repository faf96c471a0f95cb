// Stand-in for Tortuga.Shared.Enums.StimulusType (external Tortuga measurement program).
namespace Tortuga.Shared.Enums
{
    public enum StimulusType
    {
        Click,
        Chirp
    }
}

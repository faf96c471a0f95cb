/*
 * Screening stages; Unknown is zero, the value when unset.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum ScreeningStage
    {
        Unknown,
        Inpatient,
        Outpatient
    }
}

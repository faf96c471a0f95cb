/*
 * Targets a pick list can fill: twenty members numbered in order, from Screener at zero to Country
 * at nineteen. No member stands for none.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum PickListTarget
    {
        Screener,
        Facility,
        Physician,
        Insurance,
        NurseryType,
        Races,
        YesNoUnknown,
        AuditoryCortex,
        TympanicMembrane,
        ExternalAuditoryCanal,
        Conclusion,
        ParentRcGuardian,
        QualityIndicator,
        Clinician,
        State,
        Sex,
        PTA,
        Income,
        EthnicDescription,
        Country
    }
}

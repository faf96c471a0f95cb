/*
 * Kinds of configuration list. Screeners is zero, so an unset value reads as Screeners.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum Configuration
    {
        Screeners,
        Facility,
        Physician,
        RiskFactors,
        Ethnicity,
        Language,
        Insurance,
        Race,
        NurseryType,
        EducationLevel,
        Relationship
    }
}

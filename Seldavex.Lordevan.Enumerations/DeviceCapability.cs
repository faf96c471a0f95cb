/*
 * Device capability kinds. Ethnicity is zero, and no member means none.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum DeviceCapability
    {
        Ethnicity,
        Physicians,
        NurseryTypes,
        Insurances,
        PatientFields,
        AdditionalPatientFields
    }
}

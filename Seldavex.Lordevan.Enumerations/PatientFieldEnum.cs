/*
 * Patient fields numbered in order, from LastName at zero to BirthFacility at fifteen. Reordering
 * the members changes each member's number.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum PatientFieldEnum
    {
        LastName,
        FirstName,
        Sex,
        DateOfBirth,
        TimeOfBirth,
        HasScreeningConsent,
        HasTrackingConsent,
        OtherRiskFactor,
        Ethnicity,
        TrackingId,
        PrimaryCareProvider,
        NurseryType,
        Insurance,
        MothersFirstName,
        MothersLastName,
        BirthFacility
    }
}

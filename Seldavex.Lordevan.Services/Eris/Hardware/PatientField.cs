using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Eris.Hardware
{
    /// <summary>
    /// A field of the patient form on the device, which can be shown and made mandatory. Each has
    /// the value of the program's patient field it stands for.
    /// </summary>
    public enum PatientField
    {
        LastName = (int)PatientFieldEnum.LastName,
        FirstName = (int)PatientFieldEnum.FirstName,
        Sex = (int)PatientFieldEnum.Sex,
        DateOfBirth = (int)PatientFieldEnum.DateOfBirth,
        TimeOfBirth = (int)PatientFieldEnum.TimeOfBirth,
        HasScreeningConsent = (int)PatientFieldEnum.HasScreeningConsent,
        HasTrackingConsent = (int)PatientFieldEnum.HasTrackingConsent,
        OtherRiskFactor = (int)PatientFieldEnum.OtherRiskFactor,
        Ethnicity = (int)PatientFieldEnum.Ethnicity,
        TrackingId = (int)PatientFieldEnum.TrackingId,
        Physician = (int)PatientFieldEnum.PrimaryCareProvider,
        NurseryType = (int)PatientFieldEnum.NurseryType,
        Insurance = (int)PatientFieldEnum.Insurance,
        MothersFirstName = (int)PatientFieldEnum.MothersFirstName,
        MothersLastName = (int)PatientFieldEnum.MothersLastName,
        BirthFacility = (int)PatientFieldEnum.BirthFacility
    }
}

/*
 * Reasons a patient was not screened; NotSet is zero, the default.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum ReasonNotScreened
    {
        NotSet,
        Refused,
        Deceased,
        Transferred,
        Other
    }
}

/*
 * Results of changing a patient id; Ok is zero, the default.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum PatientIdUpdateStatus
    {
        Ok,
        Duplicate,
        Invalid,
        PatientIdTooLong
    }
}

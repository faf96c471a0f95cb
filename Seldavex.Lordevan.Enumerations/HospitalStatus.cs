/*
 * Two hospital statuses; Unknown is zero, the default value.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum HospitalStatus
    {
        Unknown,
        Current
    }
}

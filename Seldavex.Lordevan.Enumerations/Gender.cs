/*
 * Gender choices; None is zero, the value when unset.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum Gender
    {
        None,
        Male,
        Female
    }
}

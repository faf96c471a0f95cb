/*
 * Ear side; Unknown is zero, the value when unset.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum EarSide
    {
        Unknown,
        Left,
        Right
    }
}

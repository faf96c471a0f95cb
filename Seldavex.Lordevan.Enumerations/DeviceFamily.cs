/*
 * Device families; Unknown is zero, the value when unset.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum DeviceFamily
    {
        Unknown,
        Generic,
        Eris,
        Puncak,
        ER36,
        MB11
    }
}

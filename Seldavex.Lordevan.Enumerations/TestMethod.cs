/*
 * Three test methods; TEOAE is zero, the default value.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum TestMethod
    {
        TEOAE,
        DPOAE,
        ABR
    }
}

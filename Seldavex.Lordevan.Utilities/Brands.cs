/*
 * Names the two brands as enum values, OtoAccess being 0 and Dratelio 1.
 */
namespace Seldavex.Lordevan.Utilities
{
    public enum Brands
    {
        OtoAccess,
        Dratelio
    }
}

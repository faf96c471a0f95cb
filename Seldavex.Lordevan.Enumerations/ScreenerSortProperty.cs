/*
 * Screener fields a sort can use; Id is zero, the default.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum ScreenerSortProperty
    {
        Id,
        Password,
        IsActive
    }
}

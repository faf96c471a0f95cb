/*
 * Sort direction; Ascending is zero, so an unset order ascends.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}

/*
 * Four comparison choices as enum values, from Code (0) to OrderByText (3).
 */
namespace Seldavex.Lordevan.Utilities
{
    public enum CompareStrategy
    {
        Code,
        Text,
        CodeAndText,
        OrderByText
    }
}

// Stand-in for Prism 6 (Prism.Core): the kind of a log entry.
namespace Prism.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }
}

// Stand-in for Prism 6 (Prism.Core): the priority of a log entry.
namespace Prism.Logging
{
    public enum Priority
    {
        Low
    }
}

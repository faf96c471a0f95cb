// Stand-in for Prism 6 (Prism.Core): the logger the bootstrapper writes its steps to.
namespace Prism.Logging
{
    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}

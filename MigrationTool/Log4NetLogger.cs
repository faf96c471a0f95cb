/*
 * Adapts Prism's logging interface to log4net, mapping each Prism category to the matching log4net
 * level.
 */
using log4net;
using Prism.Logging;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace MigrationTool
{
    internal class Log4NetLogger : ILoggerFacade
    {
        /// <summary>
        /// Uses the Bootstrapper logger name, so Prism's messages appear under the same logger as
        /// the bootstrapper.
        /// </summary>
        private static readonly ILog Log4Net = LogManager.GetLogger(typeof(Bootstrapper));

        /// <summary>
        /// Priority is ignored and only the category picks the level; Exception messages are
        /// written at Error level.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            switch (category)
            {
                case Category.Debug:
                    Log4Net.Debug(message);
                    break;
                case Category.Exception:
                    Log4Net.Error(message);
                    break;
                case Category.Info:
                    Log4Net.Info(message);
                    break;
                case Category.Warn:
                    Log4Net.Warn(message);
                    break;
            }
        }
    }
}

/*
 * Adapts Prism's logger interface to log4net, sending every message through one static logger
 * named for the bootstrapper.
 */
using log4net;
using Prism.Logging;

namespace Seldavex.Lordevan.Modules.Main
{
	internal class Log4NetLogger : ILoggerFacade
	{
		#region Static Fields

		private static readonly ILog Log4Net = LogManager.GetLogger("Seldavex.Lordevan.Main.Bootstrapper");

		#endregion

		#region ILoggerFacade Members

		public void Log(string message, Category category, Priority priority)
		{
			// Priority is not used; a category without a case here is dropped without logging.
			switch(category)
			{
				case Category.Exception:
					Log4Net.Error(message);
					break;
				case Category.Warn:
					Log4Net.Warn(message);
					break;
				case Category.Info:
					Log4Net.Info(message);
					break;
				case Category.Debug:
					Log4Net.Debug(message);
					break;
			}
		}

		#endregion
	}
}

/*
 * Forwards messages raised by the observable logger base class to log4net. The constructor
 * subscribes to both the ordinary and fatal-error events, and both handlers pass their arguments
 * to one static method that picks the log4net level.
 */
using log4net;
using DRATELIO.Common.Logging;
using DRATELIO.Common.Logging.Interface;
using Enums = DRATELIO.Common.Logging.Enums;

namespace Seldavex.Lordevan.Modules.Main
{
	internal class Log4NetObservableLogger : ObservableLogger
	{
		private static readonly ILog Log4Net = LogManager.GetLogger("ObservableLogger");

		public Log4NetObservableLogger()
		{
			MessageLogged += HandleMessageLogging;
			FatalErrorLogged += HandleErrorLogging;
		}

		private void HandleMessageLogging(object sender, ILogEventArgs args)
		{
			Log(args);
		}

		private void HandleErrorLogging(object sender, ILogEventArgs args)
		{
			Log(args);
		}

		private static void Log(ILogEventArgs args)
		{
			// The exception is passed with the message at each level; a level outside these five
			// cases is not written.
			switch(args.Level)
			{
				case Enums.LogLevel.Debug:
					Log4Net.Debug(args.Message, args.Exception);
					break;
				case Enums.LogLevel.Info:
					Log4Net.Info(args.Message, args.Exception);
					break;
				case Enums.LogLevel.Warn:
					Log4Net.Warn(args.Message, args.Exception);
					break;
				case Enums.LogLevel.Error:
					Log4Net.Error(args.Message, args.Exception);
					break;
				case Enums.LogLevel.Fatal:
					Log4Net.Fatal(args.Message, args.Exception);
					break;
			}
		}
	}
}

// Stand-in for DRATELIO.Common.Logging.ObservableLogger: raises each logged message as an event for its
// subscribers to write; fatal messages go to FatalErrorLogged, all others to MessageLogged.
using System;
using DRATELIO.Common.Logging.Enums;
using DRATELIO.Common.Logging.Interface;

namespace DRATELIO.Common.Logging
{
    public class ObservableLogger : ILogger
    {
        public event EventHandler<ILogEventArgs> MessageLogged;

        public event EventHandler<ILogEventArgs> FatalErrorLogged;

        public void Log(LogLevel level, string message, Exception exception = null)
        {
            var args = new LogEventArgs { Level = level, Message = message, Exception = exception };
            (level == LogLevel.Fatal ? FatalErrorLogged : MessageLogged)?.Invoke(this, args);
        }

        private class LogEventArgs : EventArgs, ILogEventArgs
        {
            public LogLevel Level { get; set; }

            public string Message { get; set; }

            public Exception Exception { get; set; }
        }
    }
}

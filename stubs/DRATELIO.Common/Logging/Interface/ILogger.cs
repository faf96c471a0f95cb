// Stand-in for DRATELIO.Common.Logging.Interface (ILogger, ILogEventArgs): a logger that hands each
// message on as an event.
using System;
using DRATELIO.Common.Logging.Enums;

namespace DRATELIO.Common.Logging.Interface
{
    public interface ILogger
    {
        void Log(LogLevel level, string message, Exception exception = null);
    }

    public interface ILogEventArgs
    {
        LogLevel Level { get; }

        string Message { get; }

        Exception Exception { get; }
    }
}

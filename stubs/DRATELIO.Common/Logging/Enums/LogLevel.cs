// Stand-in for DRATELIO.Common.Logging.Enums.LogLevel: the levels an ObservableLogger message carries.
namespace DRATELIO.Common.Logging.Enums
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}

// Stand-in for DRATELIO.Common.Tracking.Wpf.CrashReporter: the crash-report server can't be had, so no
// report is sent; unhandled exceptions are left to the program's own handlers and the local log.
using log4net;

namespace DRATELIO.Common.Tracking.Wpf
{
    public static class CrashReporter
    {
        public static void Init()
        {
            LogManager.GetLogger(typeof(CrashReporter)).Info("Crash reports are not sent (no crash-report server).");
        }
    }
}

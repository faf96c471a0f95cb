// Stand-in for DRATELIO.Common.Tracking.Wpf (usage telemetry): the telemetry server can't be had,
// so nothing is sent; each call is written to the local log.
using System;
using log4net;

namespace DRATELIO.Common.Tracking.Wpf
{
    public class Tracker
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Tracker));

        public static Tracker Instance { get; } = new Tracker();

        public void TrackException(Exception exception, bool isFatal = false)
        {
            Log.Debug($"Exception tracked (fatal: {isFatal})", exception);
        }

        public void TrackEvent(string category, string action, string label = null)
        {
            Log.Debug($"Event tracked: {category} {action} {label}");
        }

        public void TrackScreenView(string screenName)
        {
            Log.Debug($"Screen view tracked: {screenName}");
        }
    }
}

// Stand-in for DRATELIO.Common.Tracking.Wpf.Tracker (usage telemetry): the telemetry server can't be had,
// so nothing is sent; while usage statistics are allowed, each call goes to the collector, which writes
// it to the local log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DRATELIO.Common.Tracking.Wpf
{
    public class Tracker
    {
        private readonly ApplicationInsightsTelemetryCollector collector;
        private readonly Func<bool> isTrackingAllowed;
        private readonly DateTime startTime = DateTime.Now;

        private Tracker(ApplicationInsightsTelemetryCollector collector, Func<bool> isTrackingAllowed)
        {
            this.collector = collector;
            this.isTrackingAllowed = isTrackingAllowed;
        }

        /// <summary>
        /// Collects nothing until <see cref="Init" /> gives it a collector.
        /// </summary>
        public static Tracker Instance { get; private set; } = new Tracker(null, () => false);

        public string UserId { get; } = Environment.UserName;

        public string SessionId { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The opt-in is read on every call, so a changed setting takes effect at once.
        /// </summary>
        public static void Init(ApplicationInsightsTelemetryCollector collector, Func<bool> isTrackingAllowed)
        {
            Instance = new Tracker(collector, isTrackingAllowed);
        }

        /// <param name="bypassCheck">Collects the event even when usage statistics are not allowed.</param>
        public void TrackEvent(string category, string action = null, string label = null, int? value = null,
            bool bypassCheck = false, IEnumerable<Tuple<string, string>> properties = null)
        {
            var details = properties?.Select(property => $"{property.Item1}={property.Item2}");
            Collect($"Event: {category} {action} {label} {value} {string.Join(", ", details ?? Enumerable.Empty<string>())}",
                null, bypassCheck);
        }

        public void TrackTrace(string message, TraceEventType severity = TraceEventType.Information)
        {
            Collect($"Trace ({severity}): {message}");
        }

        public void TrackException(Exception exception, bool isFatal = false)
        {
            Collect($"Exception (fatal: {isFatal})", exception);
        }

        public void TrackScreenView(string screenName)
        {
            Collect($"Screen view: {screenName}");
        }

        public void TrackApplicationExit()
        {
            Collect($"Application exit after {DateTime.Now - startTime}");
        }

        private void Collect(string telemetry, Exception exception = null, bool bypassCheck = false)
        {
            if (collector != null && (bypassCheck || isTrackingAllowed()))
            {
                collector.Collect(telemetry, exception);
            }
        }
    }
}

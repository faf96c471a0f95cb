// Stand-in for DRATELIO.Common.Tracking.ApplicationInsightsTelemetryCollector: the telemetry server can't
// be had, so nothing is sent; what would have been sent is written to the local log.
using System;
using DRATELIO.Common.Tracking.Wpf;
using log4net;

namespace DRATELIO.Common.Tracking
{
    public class ApplicationInsightsTelemetryCollector
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationInsightsTelemetryCollector));

        private readonly string productVersion;

        public ApplicationInsightsTelemetryCollector(string subscriptionKey, string productVersion, WpfEnvironment environment)
        {
            this.productVersion = productVersion;
        }

        internal void Collect(string telemetry, Exception exception)
        {
            Log.Info($"Not sent (no telemetry server), version {productVersion}: {telemetry}", exception);
        }
    }
}

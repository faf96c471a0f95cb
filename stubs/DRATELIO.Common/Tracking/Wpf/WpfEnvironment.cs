// Stand-in for DRATELIO.Common.Tracking.Wpf.WpfEnvironment, the environment a telemetry collector reports
// along: nothing is sent, so it carries nothing.
namespace DRATELIO.Common.Tracking.Wpf
{
    public class WpfEnvironment
    {
    }
}

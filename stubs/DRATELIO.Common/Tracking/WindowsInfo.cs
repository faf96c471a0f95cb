// Stand-in for DRATELIO.Common.Tracking.WindowsInfo: traces the Windows version through the tracker.
using System;
using DRATELIO.Common.Tracking.Wpf;

namespace DRATELIO.Common.Tracking
{
    public static class WindowsInfo
    {
        public static void TrackWindowsInfo(Tracker tracker)
        {
            tracker.TrackTrace($"Windows: {Environment.OSVersion}, 64-bit: {Environment.Is64BitOperatingSystem}");
        }
    }
}

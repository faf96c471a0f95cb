/*
 * Fixed Prism region name keys; a navigation request only reaches a region registered in the views
 * under the same string.
 */
namespace Seldavex.Lordevan.Modules.Main
{
	internal static class RegionNames
	{
		public static string RootRegion => "Seldavex.Lordevan.Main.RootRegion";
		public static string NavigationDrawerRegion => "Seldavex.Lordevan.Main.NavigationDrawerRegion";
		public static string SegmentRegion => "Seldavex.Lordevan.Main.SegmentRegion";
		public static string DeviceCommunicationRegion => "Seldavex.Lordevan.Main.DeviceCommunicationRegion";
	}
}

/*
 * Holds the fixed name string for the application's root region.
 */
namespace MigrationTool
{
	internal static class RegionNames
	{
		public static string RootRegion => "MigrationTool.RootRegion";
	}
}

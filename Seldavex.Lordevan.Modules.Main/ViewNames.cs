/*
 * Fixed view name keys for this module; navigation requests find a view only if it was registered
 * for navigation under the same string.
 */
namespace Seldavex.Lordevan.Modules.Main
{
	internal static class ViewNames
	{
		public static string InitializingView => "Seldavex.Lordevan.Main.InitializingView";
		public static string NavigationDrawerView => "Seldavex.Lordevan.Main.NavigationDrawerView";
		public static string MainView => "Seldavex.Lordevan.Main.MainView";
		public static string PrintView => "Seldavex.Lordevan.Main.PrintView";
		public static string FeedbackView => "Seldavex.Lordevan.Main.FeedbackView";
	}
}

/*
 * Shared string keys under which views are registered and later requested for display.
 */
namespace Seldavex.Lordevan.Modules.Tests
{
    static class ViewNames
    {
        public static string MainView => "Seldavex.Lordevan.Modules.Tests.MainView";

        public static string ExportingView => "Seldavex.Lordevan.Modules.Tests.ExportingView";
    }
}

/*
 * Holds the fixed navigation names of the four views, each prefixed with the application
 * namespace.
 */
namespace MigrationTool
{
    internal static class ViewNames
    {
        public static string InitializingView => "MigrationTool.InitializingView";

        public static string MainView => "MigrationTool.MainView";

        public static string MigratingView => "MigrationTool.MigratingView";

        public static string SummaryView => "MigrationTool.SummaryView";
    }
}

/*
 * Builds the navigation keys for the module's views by prefixing each view's name with the
 * module's namespace path, so that Module registrations and RequestNavigate calls use identical
 * strings.
 */
using Seldavex.Lordevan.Modules.DeviceCommunication.Views;

namespace Seldavex.Lordevan.Modules.DeviceCommunication
{
    static class ViewNames
    {
        static readonly string ModulePrefix = $"{nameof(Seldavex)}.{nameof(Lordevan)}.{nameof(Modules)}.{nameof(DeviceCommunication)}";

        /// <summary>
        /// For example, this yields Seldavex.Lordevan.Modules.DeviceCommunication.ShellView; each
        /// property rebuilds its string on every read.
        /// </summary>
        public static string ShellView => $"{ModulePrefix}.{nameof(ShellView)}";
        public static string SearchAndConnectView => $"{ModulePrefix}.{nameof(SearchAndConnectView)}";
        public static string ImportPatientsView => $"{ModulePrefix}.{nameof(ImportPatientsView)}";
        public static string UpdateConfigurationView => $"{ModulePrefix}.{nameof(UpdateConfigurationView)}";
        public static string ExportPatientsView => $"{ModulePrefix}.{nameof(ExportPatientsView)}";
        public static string MergePatientsView => $"{ModulePrefix}.{nameof(MergePatientsView)}";
        public static string MissingDataView => $"{ModulePrefix}.{nameof(MissingDataView)}";
        public static string ReconnectView => $"{ModulePrefix}.{nameof(ReconnectView)}";
    }
}

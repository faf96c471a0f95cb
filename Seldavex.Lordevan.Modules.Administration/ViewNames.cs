/*
 * Supplies the string keys that Module uses to register each view and that navigation uses to find
 * them. Every property builds its string again on each read. The first five come from Module's
 * namespace, and the rest are literals.
 */
namespace Seldavex.Lordevan.Modules.Administration
{
    internal static class ViewNames
    {
        /// <summary>
        /// Built from the namespace, e.g. "Seldavex.Lordevan.Modules.Administration.MainView", so it
        /// changes if the namespace is renamed.
        /// </summary>
        public static string MainView => $"{typeof(Module).Namespace}.MainView";
        /// <summary>
        /// This and the next three follow MainView's pattern, so PrintView gives
        /// "Seldavex.Lordevan.Modules.Administration.PrintView".
        /// </summary>
        public static string ExportView => $"{typeof(Module).Namespace}.ExportView";
        public static string PrintView => $"{typeof(Module).Namespace}.PrintView";
        public static string ImportView => $"{typeof(Module).Namespace}.ImportView";
        public static string PickListImportResultView => $"{typeof(Module).Namespace}.PickListImportResultView";
        /// <summary>
        /// From here on, the keys are literals without the ".Administration" segment, for example
        /// "Seldavex.Lordevan.Modules.AboutView". They stay the same if the namespace is renamed.
        /// </summary>
        public static string ExportSettingsView => "Seldavex.Lordevan.Modules.ExportSettingsView";
        public static string ImportSettingsView => "Seldavex.Lordevan.Modules.ImportSettingsView";
        public static string ImportSettingsResultView => "Seldavex.Lordevan.Modules.ImportSettingsResultView";
        public static string AboutView => "Seldavex.Lordevan.Modules.AboutView";
        public static string AuditLoggingView => "Seldavex.Lordevan.Modules.AuditLoggingView";
        public static string AuditLogExportView => "Seldavex.Lordevan.Modules.AuditLogExportView";
        public static string PatientDetailFieldsView => "Seldavex.Lordevan.Modules.PatientDetailFieldsView";
        public static string ConfigureUploadView => "Seldavex.Lordevan.Modules.ConfigureUploadView";
        public static string UploadHistoryView => "Seldavex.Lordevan.Modules.UploadHistoryView";
        public static string ConfigureFileFormatsView => "Seldavex.Lordevan.Modules.ConfigureFileFormatsView";
    }
}

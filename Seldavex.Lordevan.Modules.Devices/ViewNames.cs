/*
 * Supplies the string keys under which Module registers the device views and by which
 * MainViewModel navigates to them.
 */
namespace Seldavex.Lordevan.Modules.Devices
{
    internal static class ViewNames
    {
        /// <summary>
        /// Example: MainView yields "Seldavex.Lordevan.Modules.Devices.MainView"; the namespace prefix
        /// keeps keys unique across modules.
        /// </summary>
        public static string MainView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(MainView)}";
        /// <summary>
        /// Each key ends with nameof its own property, so renaming a property renames its key at
        /// every use; the string is rebuilt on each access but always comes out the same.
        /// </summary>
        public static string ScreenersView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(ScreenersView)}";
        public static string FacilitiesView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(FacilitiesView)}";
        public static string RiskFactorsView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(RiskFactorsView)}";
        public static string EthnicitiesView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(EthnicitiesView)}";
        public static string OptionsView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(OptionsView)}";
        public static string PatientFieldsView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(PatientFieldsView)}";
        public static string ProtocolsView => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.{nameof(ProtocolsView)}";
    }
}

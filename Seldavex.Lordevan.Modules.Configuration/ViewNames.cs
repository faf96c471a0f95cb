/*
 * Keys under which Module registers each view. Each key is the module namespace followed by the
 * view class name, so RacesView maps to the namespace plus ".RacesView". The properties are
 * expression-bodied, so each read returns its literal and the class holds no state.
 */
namespace Seldavex.Lordevan.Modules.Configuration
{
    static class ViewNames
    {
        /// <summary>
        /// Also exposed publicly through Module.MainView, which is the only outside route to these
        /// keys.
        /// </summary>
        public static string MainView => "Seldavex.Lordevan.Modules.Configuration.MainView";
        public static string ScreenersView => "Seldavex.Lordevan.Modules.Configuration.ScreenersView";
        public static string RiskFactorsView => "Seldavex.Lordevan.Modules.Configuration.RiskFactorsView";
        public static string FacilitiesView => "Seldavex.Lordevan.Modules.Configuration.FacilitiesView";
        public static string PhysiciansView => "Seldavex.Lordevan.Modules.Configuration.PhysiciansView";
        public static string EthnicitiesView => "Seldavex.Lordevan.Modules.Configuration.EthnicitiesView";
        public static string LanguagesView => "Seldavex.Lordevan.Modules.Configuration.LanguagesView";
        public static string EducationLevelView => "Seldavex.Lordevan.Modules.Configuration.EducationLevelView";
        public static string InsurancesView => "Seldavex.Lordevan.Modules.Configuration.InsurancesView";
        public static string NurseryTypesView => "Seldavex.Lordevan.Modules.Configuration.NurseryTypesView";
        public static string RacesView => "Seldavex.Lordevan.Modules.Configuration.RacesView";
        public static string RelationshipsView => "Seldavex.Lordevan.Modules.Configuration.RelationshipsView";
    }
}

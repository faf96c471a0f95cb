namespace Seldavex.Lordevan.Modules.Patients
{
    /// <summary>
    /// Mapping of Module specific regions.
    /// </summary>
    internal static class RegionNames
    {
        /// <summary>
        /// Gets the patient list region.
        /// </summary>
        public static string PatientListRegion => "Seldavex.Lordevan.Modules.Patients.PatientListRegion";

        /// <summary>
        /// Gets the selected patient region.
        /// </summary>
        public static string SelectedPatientRegion => "Seldavex.Lordevan.Modules.Patients.SelectedPatientRegion";

        /// <summary>
        /// Gets the selected test region.
        /// </summary>
        public static string SelectedTestRegion => "Seldavex.Lordevan.Modules.Patients.SelectedTestRegion";
    }
}

namespace Seldavex.Lordevan.Modules.Patients
{
    /// <summary>
    /// Mapping of Module specific regions.
    /// </summary>
    internal static class PatientRecordRegions
    {
        /// <summary>
        /// Gets the ContextBar region.
        /// </summary>
        public static string ContextBar => "Seldavex.Lordevan.Modules.Patients.PatientViewContextBar";

        /// <summary>
        /// Gets the EditBar region.
        /// </summary>
        public static string EditBar => "Seldavex.Lordevan.Modules.Patients.PatientViewEditBar";

        /// <summary>
        /// Gets the Frame region.
        /// </summary>
        public static string Frame => "Seldavex.Lordevan.Modules.Patients.PatientViewFrame";

        /// <summary>
        /// Gets the Content region.
        /// </summary>
        public static string Content => "Seldavex.Lordevan.Modules.Patients.PatientViewContent";
    }
}

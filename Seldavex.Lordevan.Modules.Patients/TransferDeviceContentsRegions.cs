namespace Seldavex.Lordevan.Modules.Patients
{
    /// <summary>
    /// Defines regions within TransferDeviceContentsView.
    /// </summary>
    internal static class TransferDeviceContentsRegions
    {
        /// <summary>
        /// Gets the frame region identifier.
        /// </summary>
        public static string Frame => "Seldavex.Lordevan.Modules.Patients.PatientViewFrame";

        /// <summary>
        /// Gets the content region identifier.
        /// </summary>
        public static string Content => "Seldavex.Lordevan.Modules.Patients.PatientViewContent";
    }
}

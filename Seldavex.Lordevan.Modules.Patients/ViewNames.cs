namespace Seldavex.Lordevan.Modules.Patients
{
    /// <summary>
    /// Mapping of Module specific view names.
    /// </summary>
    internal static class ViewNames
    {
        /// <summary>
        /// Gets the Main View identification string.
        /// </summary>
        public static string MainView => "Seldavex.Lordevan.Modules.Patients.MainView";

        /// <summary>
        /// Gets the Patient List View identification string.
        /// </summary>
        public static string PatientListView => "Seldavex.Lordevan.Modules.Patients.PatientListView";

        /// <summary>
        /// Gets the Selected Patient View identification string.
        /// </summary>
        public static string SelectedPatientView => "Seldavex.Lordevan.Modules.Patients.SelectedPatientView";
        
        /// <summary>
        /// Gets the Selected Test View identification string.
        /// </summary>
        public static string SelectedTestView => "Seldavex.Lordevan.Modules.Patients.SelectedTestView";

        /// <summary>
        /// Gets the Edit Test View identification string.
        /// </summary>
        public static string EditTestView => "Seldavex.Lordevan.Modules.Patients.EditTestView";
        
        /// <summary>
        /// Gets the Create Patient View identification string.
        /// </summary>
        public static string CreatePatientView => "Seldavex.Lordevan.Modules.Patients.CreatePatientView";
        
        /// <summary>
        /// Gets the Delete Dual Test View identification string.
        /// </summary>
        public static string DeleteDualTestView => "Seldavex.Lordevan.Modules.Patients.DeleteDualTestView";

        /// <summary>
        /// Gets the Unassigned Tests View identification string.
        /// </summary>
        public static string UnassignedTestsView => "Seldavex.Lordevan.Modules.Patients.UnassignedTestsView";

        /// <summary>
        /// Gets the Create Unassigned Tests Patient View identification string.
        /// </summary>
        public static string CreateUnassignedTestsPatientView => "Seldavex.Lordevan.Modules.Patients.CreateUnassignedTestsPatientView";

        /// <summary> 
        /// Gets the Import View identification string.
        /// </summary>
        public static string ImportPatientsView => "Seldavex.Lordevan.Modules.Patients.Views.ImportPatientsView";

        /// <summary> 
        /// Gets the Merge Patients View identification string.
        /// </summary>
        public static string MergePatientsView => "Seldavex.Lordevan.Modules.Patients.View.MergePatientsView";
    }
}

using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Patients.Import;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    /// <summary>
    /// Passed to the merge dialog under Key through its navigation parameters.
    /// </summary>
    internal class MergeDialogParameters
    {
        public static string Key => nameof(MergeDialogParameters);

        public IPatientOverview NewPatientOverview { get; set; }
		
        public List<MergedData> AutoMergedDataCollection { get; set; }
    }
}

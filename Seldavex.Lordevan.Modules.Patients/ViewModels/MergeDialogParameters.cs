/*
 * Carries the new patient's overview and the automatically merged data into the merge dialog,
 * looked up under the class name as key.
 */
using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Patients.Import;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    public class MergeDialogParameters
    {
        public static string Key => nameof(MergeDialogParameters);

        public IPatientOverview NewPatientOverview { get; set; }
		
        public List<MergedData> AutoMergedDataCollection { get; set; }
    }
}

using Seldavex.Lordevan.Services.Patients.Import;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    /// <summary>
    /// Read back from the merge dialog's result under Key; each caller picks the answer for a missing entry.
    /// </summary>
    public class MergeDialogResult
    {
        public static string Key => nameof(MergeDialogResult);

        public MergeConflictResolutionData MergeConflictResolutionData { get; set; }
    }
}

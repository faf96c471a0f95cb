using Seldavex.Lordevan.Services.Patients.Import;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    /// <summary>
    /// Read back from the merge dialog's result under Key; a missing entry is treated as Cancel.
    /// </summary>
    internal class MergeDialogResult
    {
        public static string Key => nameof(MergeDialogResult);

        public MergeConflictResolutionData MergeConflictResolutionData { get; set; }
    }
}

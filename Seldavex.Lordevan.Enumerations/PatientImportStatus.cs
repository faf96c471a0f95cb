/*
 * Per-patient import results; Valid is zero, the default value.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum PatientImportStatus
    {
        Valid,
        New,
        Updated,
        Merged,
        Skipped,
        Error
    }
}

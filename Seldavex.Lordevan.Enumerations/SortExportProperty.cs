/*
 * Keys an export sort can use; Date is zero, the default.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum SortExportProperty
    {
        Date,
        PatientId,
        LastName
    }
}

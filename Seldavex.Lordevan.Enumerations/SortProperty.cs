/*
 * Fields a sort can use; FirstName is zero, the default.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum SortProperty
    {
        FirstName,
        PatientId,
        BirthDate,
        UpdateDate
    }
}

/*
 * Audit log fields a sort can use; CreatedDateTime is zero.
 */
namespace Seldavex.Lordevan.Enumerations
{
    public enum AuditLogSortProperty
    {
        CreatedDateTime,
        Entity,
        PatientId,
        TestId,
        User,
        ChangeSet
    }
}

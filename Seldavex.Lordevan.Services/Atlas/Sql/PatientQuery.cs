namespace Seldavex.Lordevan.Atlas.Sql
{
    public interface IPatientQuery
    {
    }

    /// <summary>
    /// Registered by the Bootstrapper; nothing calls it yet.
    /// </summary>
    public class PatientQuery : IPatientQuery
    {
    }
}

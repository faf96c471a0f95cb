namespace Seldavex.Lordevan.Atlas.Sql
{
    public interface ISqlAccess
    {
    }

    /// <summary>
    /// Registered by the Bootstrapper; nothing calls it yet.
    /// </summary>
    public class SqlAccess : ISqlAccess
    {
    }
}

namespace Seldavex.Lordevan.Atlas
{
    public interface IDbLogService
    {
    }

    /// <summary>
    /// Registered by both Bootstrappers; nothing calls it yet.
    /// </summary>
    public class DbLogService : IDbLogService
    {
    }
}

namespace Seldavex.Lordevan.Atlas.Sql
{
    public interface ITestQuery
    {
    }

    /// <summary>
    /// Registered by the Bootstrapper; nothing calls it yet.
    /// </summary>
    public class TestQuery : ITestQuery
    {
    }
}

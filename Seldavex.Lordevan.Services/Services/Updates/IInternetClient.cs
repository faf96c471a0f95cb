namespace Seldavex.Lordevan.Services.Updates
{
    /// <summary>
    /// Registered by the main program; nothing calls a member of it.
    /// </summary>
    public interface IInternetClient
    {
    }
}

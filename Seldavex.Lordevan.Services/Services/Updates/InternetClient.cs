/*
 * Implements IInternetClient with an empty class that holds no state.
 */
namespace Seldavex.Lordevan.Services.Updates
{
    public class InternetClient : IInternetClient
    {
    }
}

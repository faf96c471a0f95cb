using IA.Atlas.Adapter;

namespace Seldavex.Lordevan.Atlas
{
    public interface IAtlasClientCommunication
    {
    }

    /// <summary>
    /// Registered by the Bootstrapper; nothing calls it yet.
    /// </summary>
    public class AtlasClientCommunication : IAtlasClientCommunication
    {
        public AtlasClientCommunication(IAtlasAdapter adapter)
        {
        }
    }
}

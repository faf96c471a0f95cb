using IA.Atlas.Adapter;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// Keeps an object as XML in the application's settings of the host database platform, under
    /// the given key.
    /// </summary>
    public class SettingsRepository<T> : XmlSerializer<T>
    {
        public SettingsRepository(IAtlasAdapter adapter, string key)
            : base(new AtlasSettingFile(adapter, key, false))
        {
        }
    }
}

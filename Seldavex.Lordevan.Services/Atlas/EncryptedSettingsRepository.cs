using IA.Atlas.Adapter;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// Keeps an object encrypted in the application's settings of the host database platform,
    /// under the given key, for data such as credentials that must not be readable there.
    /// </summary>
    public class EncryptedSettingsRepository<T> : Encryptor<T>
    {
        public EncryptedSettingsRepository(IAtlasAdapter adapter, string key)
            : base(new AtlasSettingFile(adapter, key, true))
        {
        }
    }
}

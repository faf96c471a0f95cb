using System;
using System.Text;
using IA.Atlas.Adapter;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// One application setting of the host database platform, read and written as the contents of
    /// a file. Text is kept as it is; binary contents are kept as Base64.
    /// </summary>
    internal class AtlasSettingFile : IFile
    {
        private readonly IAtlasAdapter adapter;
        private readonly string key;
        private readonly bool isBinary;

        public AtlasSettingFile(IAtlasAdapter adapter, string key, bool isBinary)
        {
            this.adapter = adapter;
            this.key = key;
            this.isBinary = isBinary;
        }

        public void Save(byte[] bytes)
        {
            adapter.SetSetting(key, isBinary ? Convert.ToBase64String(bytes) : Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Null when nothing is stored under the key.
        /// </summary>
        public byte[] Load()
        {
            var value = adapter.GetSetting(key);
            if (value == null)
            {
                return null;
            }

            return isBinary ? Convert.FromBase64String(value) : Encoding.UTF8.GetBytes(value);
        }
    }
}

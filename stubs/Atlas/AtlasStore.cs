// Stand-in for the host database platform's database: everything the platform keeps, held in one
// XML file in the program's data folder so that it outlives a run. The environment variable
// ATLAS_DATA_FILE points it at another file (tests use this).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using IA.Atlas.Interface;

namespace IA.Atlas.Adapter
{
    public class AtlasData
    {
        public int LastId { get; set; }
        public int CurrentUserId { get; set; }
        public List<AtlasPatient> Patients { get; set; } = new List<AtlasPatient>();
        public List<AtlasSession> Sessions { get; set; } = new List<AtlasSession>();
        public List<AtlasSetting> Settings { get; set; } = new List<AtlasSetting>();
        public List<AtlasLogEntry> LogEntries { get; set; } = new List<AtlasLogEntry>();
        public List<AtlasUser> Users { get; set; } = new List<AtlasUser>();
        public List<AtlasExaminer> Examiners { get; set; } = new List<AtlasExaminer>();
        public List<AtlasPermissionGroup> PermissionGroups { get; set; } = new List<AtlasPermissionGroup>();

        public int NextId() => ++LastId;

        /// <summary>
        /// A new store holds the one signed-on user: enabled, an examiner, with full rights.
        /// </summary>
        internal static AtlasData CreateNew()
        {
            var data = new AtlasData();
            var group = new AtlasPermissionGroup { Name = "Administrators" };
            group.Permissions.Add(new AtlasPermission { Object = PermissionObject.All, Create = true, Read = true, Update = true, Delete = true });
            data.PermissionGroups.Add(group);
            data.CurrentUserId = data.NextId();
            data.Users.Add(new AtlasUser { Id = data.CurrentUserId, Name = "Administrator", PermissionGroup = group.Name, IsEnabled = true });
            data.Examiners.Add(new AtlasExaminer { Id = data.NextId(), UserId = data.CurrentUserId, Name = "Administrator" });
            return data;
        }
    }

    internal class AtlasStore
    {
        private static readonly object Sync = new object();
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(AtlasData));

        private readonly string path;
        private AtlasData data;
        private DateTime loadedWriteTime;
        private long loadedLength;

        public AtlasStore()
        {
            path = Environment.GetEnvironmentVariable("ATLAS_DATA_FILE");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HearSIM", "Atlas.xml");
            }
        }

        public T Read<T>(Func<AtlasData, T> read)
        {
            lock (Sync)
            {
                Load();
                return read(data);
            }
        }

        public T Write<T>(Func<AtlasData, T> write)
        {
            lock (Sync)
            {
                Load();
                var result = write(data);
                Save();
                return result;
            }
        }

        public void Write(Action<AtlasData> write) => Write(d => { write(d); return 0; });

        public void ClearCache()
        {
            lock (Sync)
            {
                data = null;
            }
        }

        /// <summary>
        /// Reads the file again when another adapter (or process) has written it since.
        /// </summary>
        private void Load()
        {
            var file = new FileInfo(path);
            if (!file.Exists)
            {
                data = data ?? AtlasData.CreateNew();
                return;
            }

            if (data != null && file.LastWriteTimeUtc == loadedWriteTime && file.Length == loadedLength)
            {
                return;
            }

            using (var stream = file.OpenRead())
            {
                data = (AtlasData)Serializer.Deserialize(stream);
            }

            loadedWriteTime = file.LastWriteTimeUtc;
            loadedLength = file.Length;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, data);
            }

            var file = new FileInfo(path);
            loadedWriteTime = file.LastWriteTimeUtc;
            loadedLength = file.Length;
        }
    }
}

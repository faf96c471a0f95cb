using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using IA.Atlas.Adapter;
using IA.Atlas.Interface;

namespace Seldavex.Lordevan.Atlas
{
    public interface IDbLog
    {
        void Write<T>(string category, IEnumerable<T> entries) where T : DbLogEntry;

        /// <summary>
        /// The entries of the category, oldest first.
        /// </summary>
        List<T> Read<T>(string category) where T : DbLogEntry;

        void Delete(IEnumerable<string> ids);
    }

    /// <summary>
    /// An entry of the program's logs. Id and CreateDate are given by the store.
    /// </summary>
    public abstract class DbLogEntry
    {
        [XmlIgnore]
        public string Id { get; set; }

        [XmlIgnore]
        public DateTime CreateDate { get; set; }
    }

    /// <summary>
    /// The program's logs, kept as XML in the log of the host database platform.
    /// </summary>
    public class DbLog : IDbLog
    {
        private readonly IAtlasAdapter adapter;

        public DbLog(IAtlasAdapter adapter)
        {
            this.adapter = adapter;
        }

        public void Write<T>(string category, IEnumerable<T> entries) where T : DbLogEntry
        {
            var serializer = new XmlSerializer(typeof(T));
            adapter.AddLogEntries(entries.Select(e => new AtlasLogEntry { Category = category, Data = XmlText.Serialize(serializer, e) }).ToList());
        }

        public List<T> Read<T>(string category) where T : DbLogEntry
        {
            var serializer = new XmlSerializer(typeof(T));
            return adapter.GetLogEntries(category).OrderBy(e => e.Created).Select(e =>
            {
                var entry = XmlText.Deserialize<T>(serializer, e.Data);
                entry.Id = e.Id.ToString();
                entry.CreateDate = e.Created;
                return entry;
            }).ToList();
        }

        public void Delete(IEnumerable<string> ids)
        {
            adapter.DeleteLogEntries(ids.Select(Guid.Parse));
        }
    }
}

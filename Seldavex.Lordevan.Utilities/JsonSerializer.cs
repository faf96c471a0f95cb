/*
 * Persists a T through an IFile as UTF-8 JSON using Json.NET. Every failure in loading, decoding,
 * parsing, encoding or saving is rethrown as a PersistentFailedException that keeps the cause as
 * its inner exception.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Seldavex.Lordevan.Utilities
{
    /// <summary>
    /// Stores an object as JSON (UTF-8) in a file.
    /// </summary>
    public class JsonSerializer<T> : IPersistent<T>
    {
        private readonly IFile file;

        public JsonSerializer(IFile file)
        {
            this.file = file;
        }

        public T Restore()
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(file.Load()));
            }
            catch (Exception e)
            {
                throw new PersistentFailedException(string.Format("Unable to restore object of type :{0}", typeof(T)), e);
            }
        }

        public void Store(T item)
        {
            try
            {
                // SerializeObject runs with default settings, so the JSON is unindented and
                // carries no type names.
                file.Save(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(item)));
            }
            catch (Exception e)
            {
                throw new PersistentFailedException(string.Format("Unable to store object of type :{0}", typeof(T)), e);
            }
        }
    }
}

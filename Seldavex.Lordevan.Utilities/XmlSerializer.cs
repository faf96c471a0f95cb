/*
 * Persists a T through an IFile as XML, using a framework XmlSerializer built once per instance
 * for typeof(T). Restore deserializes the loaded bytes from a memory stream. Store serializes into
 * a fresh memory stream and saves its content. Any failure in either is rethrown as a
 * PersistentFailedException that keeps the cause.
 */
using System;
using System.IO;

namespace Seldavex.Lordevan.Utilities
{
    /// <summary>
    /// Stores an object as XML in a file.
    /// </summary>
    public class XmlSerializer<T> : IPersistent<T>
    {
        private readonly IFile file;

        private readonly System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

        public XmlSerializer(IFile file)
        {
            this.file = file;
        }

        public T Restore()
        {
            try
            {
                using (var stream = new MemoryStream(file.Load()))
                {
                    return (T)serializer.Deserialize(stream);
                }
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
                using (var stream = new MemoryStream())
                {
                    serializer.Serialize(stream, item);
                    // ToArray copies only the bytes written, not the stream's unused buffer
                    // capacity as GetBuffer would.
                    file.Save(stream.ToArray());
                }
            }
            catch (Exception e)
            {
                throw new PersistentFailedException(string.Format("Unable to store object of type :{0}", typeof(T)), e);
            }
        }
    }
}

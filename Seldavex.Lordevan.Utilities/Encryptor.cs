/*
 * Persists one object of type T by XML-serializing it, encrypting the result with DES and handing
 * the bytes to an IFile; Restore reverses these steps. Any failure in either direction surfaces as
 * a PersistentFailedException, which callers can treat as having no usable stored data.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Seldavex.Lordevan.Utilities
{
    public class Encryptor<T> : IPersistent<T>
    {
        private readonly IFile file;

        private readonly XmlSerializer serializer;
        /// <summary>
        /// Used as both key and IV in Store and Restore, so the two methods must keep using the
        /// same array.
        /// </summary>
        private readonly byte[] key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        public Encryptor(IFile file)
        {
            this.file = file;
            // XmlSerializer requires T to be a public type with a public parameterless
            // constructor; construction throws otherwise.
            serializer = new XmlSerializer(typeof(T));
        }

        public T Restore()
        {
            var desProvider = new DESCryptoServiceProvider();

            try
            {
                // file.Load throws when nothing readable exists, and that error is wrapped below
                // like a decryption or XML error.
                using (var ms = new MemoryStream(file.Load()))
                {
                    using (var cryptoStream = new CryptoStream(ms, desProvider.CreateDecryptor(key, key), CryptoStreamMode.Read))
                    {
                        using (var reader = new StreamReader(cryptoStream))
                        {
                            return (T)serializer.Deserialize(reader);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Wrapping every exception type lets callers such as DefaultingListService fall
                // back by catching a single exception type.
                throw new PersistentFailedException(string.Format("Unable to restore object of type :{0}", typeof(T)), e);
            }
        }

        public void Store(T item)
        {
            var desProvider = new DESCryptoServiceProvider();
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(ms, desProvider.CreateEncryptor(key, key), CryptoStreamMode.Write))
                    {
                        using (var writer = new StreamWriter(cryptoStream))
                        {
                            serializer.Serialize(writer, item);
                        }
                    }

                    // Disposing the writer above flushes the final padded block into ms, and
                    // ToArray still works after that disposal closed the stream; file.Save runs
                    // only once serialization has succeeded, so a failed store leaves the earlier
                    // bytes in place.
                    file.Save(ms.ToArray());
                }
            }
            catch (Exception e)
            {
                throw new PersistentFailedException(string.Format("Unable to store object of type :{0}", typeof(T)), e);
            }
        }
    }
}

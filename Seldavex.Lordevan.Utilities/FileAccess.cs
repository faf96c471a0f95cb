/*
 * Forwards each IFileAccess call unchanged to System.IO.File, so File's save and load sequence
 * runs against the real file system.
 */
using System.IO;

namespace Seldavex.Lordevan.Utilities
{
    public class FileAccess : IFileAccess
    {
        public void WriteAllBytes(string path, byte[] bytes)
        {
            System.IO.File.WriteAllBytes(path, bytes);
        }

        public byte[] ReadAllBytes(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        public void Delete(string path)
        {
            // System.IO.File.Delete does nothing when the file doesn't exist, so the first save
            // through File succeeds.
            System.IO.File.Delete(path);
        }

        public void Move(string sourceFileName, string destFileName)
        {
            // Move throws if destFileName already exists, which is why File deletes the target
            // first.
            System.IO.File.Move(sourceFileName, destFileName);
        }
    }
}

/*
 * Adds a FileInfo extension giving its name without the last extension, e.g. "a.b.txt" gives
 * "a.b".
 */
using System.IO;

namespace Seldavex.Lordevan.Utilities
{
    public static class FileInfoExtensions
    {
        public static string GetNameWithoutExtension(this FileInfo fileInfo)
        {
            return Path.GetFileNameWithoutExtension(fileInfo.Name);
        }
    }
}

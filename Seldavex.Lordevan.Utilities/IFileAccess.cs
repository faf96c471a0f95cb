/*
 * Abstracts path-based file work: whole-file byte reads and writes, delete and move, shaped like
 * System.IO.File's statics.
 */
namespace Seldavex.Lordevan.Utilities
{
    public interface IFileAccess
    {
        void WriteAllBytes(string path, byte[] bytes);

        byte[] ReadAllBytes(string path);

        void Delete(string path);

        void Move(string sourceFileName, string destFileName);
    }
}

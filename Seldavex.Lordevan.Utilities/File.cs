/*
 * Saves bytes by writing a temporary sibling file and then swapping it into place, and loads from
 * the main file with the temporary one as a fallback.
 */
using System;

namespace Seldavex.Lordevan.Utilities
{
    public class File : IFile
    {
        private readonly IFileAccess fileAccess;
        private readonly string filename;
        private readonly string tempFilename;

        public File(string filename, IFileAccess fileAccess)
        {
            this.fileAccess = fileAccess;
            this.filename = filename;
            tempFilename = filename + ".tmp";
        }

        public void Save(byte[] bytes)
        {
            // The old file is removed only after the new bytes are fully written, so a failure
            // before the move leaves a temp file that Load can fall back to.
            fileAccess.WriteAllBytes(tempFilename, bytes);

            fileAccess.Delete(filename);
            // Deleting first is needed because Move throws when the destination exists.
            fileAccess.Move(tempFilename, filename);
        }

        public byte[] Load()
        {
            try
            {
                return fileAccess.ReadAllBytes(filename);
            }
            catch (Exception)
            {
            }

            // Any error reading the main file, such as the file being missing after an interrupted
            // save, leads to a read of the temp file; if that read also fails, its exception
            // propagates.
            return fileAccess.ReadAllBytes(tempFilename);
        }
    }
}

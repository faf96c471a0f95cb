/*
 * Contract for a BitmapImage that can be replaced from a named file or deleted.
 */
using System.Windows.Media.Imaging;

namespace Seldavex.Lordevan.Utilities
{
    public interface IBitmapFile
    {
        BitmapImage BitmapImage { get; }

        void Update(string sourceFilename);

        void Delete();
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Utilities
{
    /// <summary>
    /// Extensions and file dialog filters of the file formats, and the export formats the user
    /// chose to be offered (<see cref="Items"/>, stored on each change).
    /// </summary>
    public class FileFormatProvider
    {
        private static readonly Dictionary<FileFormat, string> Descriptions = new Dictionary<FileFormat, string>
        {
            { FileFormat.Csv, "CSV files" },
            { FileFormat.HSIM, "Settings files" },
            { FileFormat.GraphicsFiles, "Image files" },
            { FileFormat.Configuration, "Settings files" },
            { FileFormat.Xml, "XML files" },
            { FileFormat.HiTrack, "HiTrack files" }
        };

        private static readonly Dictionary<FileFormat, string> Extensions = new Dictionary<FileFormat, string>
        {
            { FileFormat.Csv, "csv" },
            { FileFormat.HSIM, "hsim" },
            { FileFormat.GraphicsFiles, "png" },
            { FileFormat.Configuration, "hsim" },
            { FileFormat.Xml, "xml" },
            { FileFormat.HiTrack, "txt" }
        };

        private readonly ListService<FileFormatOption> options;

        public FileFormatProvider(IPersistent<List<FileFormatOption>> persistent)
        {
            options = new ListService<FileFormatOption>(persistent);

            // A format not yet in the stored list (first start) is offered.
            foreach (var format in AllNonSpecialFormats.Where(f => Items.All(o => o.Format != f)))
            {
                Items.Add(new FileFormatOption(format, true));
            }
        }

        /// <summary>
        /// The formats tests are exported to and patients imported from; the others serve one
        /// dialog each.
        /// </summary>
        public static IEnumerable<FileFormat> AllNonSpecialFormats { get; } = new[] { FileFormat.Xml, FileFormat.HiTrack };

        public ObservableCollection<FileFormatOption> Items => options.Items;

        public IEnumerable<FileFormat> GetExportFileFormats() => Items.Where(o => o.IsVisible).Select(o => o.Format).ToList();

        public IEnumerable<FileFormat> GetImportFileFormats() => AllNonSpecialFormats;

        public string GetExportFileFormatsFilter(bool encrypted) => string.Join("|", GetExportFileFormats().Select(f => GetFileFormatFilter(f, encrypted)));

        /// <summary>
        /// The 1-based filter index of the format, as file dialogs count them; 0 if it is not
        /// offered.
        /// </summary>
        public int GetExportFileFormatsFilterIndex(FileFormat format) => GetExportFileFormats().ToList().IndexOf(format) + 1;

        public FileFormat GetExportFileFormatFromFilterIndex(int index) => GetExportFileFormats().ElementAt(index - 1);

        /// <summary>
        /// An encrypted file (a password-protected zip, see <see cref="ExportCryptService"/>)
        /// gets the plain extension followed by "z".
        /// </summary>
        public static string GetExtension(FileFormat format, bool encrypted) => encrypted ? Extensions[format] + "z" : Extensions[format];

        public static string GetFileFormatFilter(FileFormat format, bool encrypted = false)
        {
            var pattern = format == FileFormat.GraphicsFiles ? "*.png;*.jpg;*.jpeg;*.bmp;*.gif" : $"*.{GetExtension(format, encrypted)}";
            return $"{(encrypted ? "Encrypted " : string.Empty)}{Descriptions[format]} ({pattern})|{pattern}";
        }
    }
}

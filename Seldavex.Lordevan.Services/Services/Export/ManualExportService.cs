/*
 * Restores the last manual export choices when built and writes them back through the same store
 * after every change. A failed restore starts from defaults, and a failed store is only logged, so
 * the in-memory values stay in use.
 */
using System.IO;
using log4net;
using Prism.Mvvm;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Export
{
    /// <summary>
    /// The format, file and encryption of the last manual test export, offered again next time.
    /// </summary>
    public class ManualExportService : BindableBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ManualExportService));
        private readonly IPersistent<Data> persistent;
        private readonly Data data;

        public ManualExportService(IPersistent<Data> persistent, string defaultDirectory)
        {
            this.persistent = persistent;
            try
            {
                data = persistent.Restore();
            }
            catch (PersistentFailedException)
            {
                // Such fresh data has the file name "Export", encryption off and the format's
                // default enum value.
                data = new Data { Directory = defaultDirectory };
            }
        }

        public FileFormat Format => data.Format;

        public string FileName => data.FileName;

        public string Directory => data.Directory;

        /// <summary>
        /// The extension of the format, with its dot, e.g. ".xml" or encrypted ".xmlz".
        /// </summary>
        public string Extension => $".{FileFormatProvider.GetExtension(Format, EncryptExportFile)}";

        public bool EncryptExportFile
        {
            get => data.EncryptExportFile;
            set
            {
                data.EncryptExportFile = value;
                Store();
                RaisePropertyChanged();
                // Extension depends on the encryption flag, so its bindings are told as well.
                RaisePropertyChanged(nameof(Extension));
            }
        }

        public void ApplyChanges(FileFormat format, string fileName)
        {
            data.Format = format;
            // A full path such as C:\out\tests.xml is split into FileName tests.xml and Directory
            // C:\out.
            data.FileName = Path.GetFileName(fileName);
            data.Directory = Path.GetDirectoryName(fileName);
            Store();
            // An empty property name signals that every property may have changed, since format,
            // file and directory change together.
            RaisePropertyChanged(string.Empty);
        }

        private void Store()
        {
            try
            {
                persistent.Store(data);
            }
            catch (PersistentFailedException e)
            {
                Log.Error(e);
            }
        }

        public class Data
        {
            public FileFormat Format { get; set; }

            public string FileName { get; set; } = "Export";

            public string Directory { get; set; }

            public bool EncryptExportFile { get; set; }
        }
    }
}

/*
 * Keeps the settings for automatic export (format, encryption and target file) in a persisted Data
 * object and runs an export of a given set of tests with them through ExportService. Every setter
 * stores the settings at once, and a change of format or encryption also rewrites the file name's
 * extension. If the stored settings cannot be restored, they start with an XML file named Export
 * in the given default directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Prism.Mvvm;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Export
{
    public class AutomaticExportService : BindableBase, IAutomaticExportService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AutomaticExportService));
        private readonly IPersistent<Data> persistent;
        private readonly ExportService exportService;
        private readonly Data data;

        public AutomaticExportService(IPersistent<Data> persistent, ExportService exportService, string defaultDirectory)
        {
            this.persistent = persistent;
            this.exportService = exportService;
            try
            {
                data = persistent.Restore();
            }
            catch (PersistentFailedException)
            {
                data = new Data { ExportFilename = Path.Combine(defaultDirectory, $"Export.{FileFormatProvider.GetExtension(FileFormat.Xml, false)}") };
            }
        }

        /// <summary>
        /// Changing the format or the encryption gives the export file the matching extension.
        /// </summary>
        public FileFormat SelectedExportFormat
        {
            get => data.SelectedExportFormat;
            set
            {
                data.SelectedExportFormat = value;
                UpdateExtension();
            }
        }

        public bool EncryptExportFile
        {
            get => data.EncryptExportFile;
            set
            {
                data.EncryptExportFile = value;
                UpdateExtension();
            }
        }

        public string ExportFilename
        {
            get => data.ExportFilename;
            set
            {
                data.ExportFilename = value;
                Store();
            }
        }

        public void Export(IEnumerable<Test> tests)
        {
            // An empty or null file name throws before NewExport, so no export is started and no
            // file is touched.
            if (string.IsNullOrEmpty(ExportFilename))
            {
                throw new ArgumentNullException(nameof(ExportFilename));
            }

            // The fourth argument makes the export append to an existing file; whether incomplete
            // tests are left out comes from the shared export settings.
            exportService.NewExport(SelectedExportFormat, ExportFilename, EncryptExportFile, true, exportService.ExportSettingsService.AreIncompleteTestsExcluded);
            foreach (var test in tests)
            {
                exportService.Export(test);
            }

            exportService.FinishExport();
        }

        private void UpdateExtension()
        {
            if (!string.IsNullOrEmpty(ExportFilename))
            {
                // An empty file name keeps no extension, but the settings are still stored.
                data.ExportFilename = Path.ChangeExtension(ExportFilename, FileFormatProvider.GetExtension(SelectedExportFormat, EncryptExportFile));
            }

            Store();
        }

        private void Store()
        {
            try
            {
                // A storage failure is only logged, so the changed settings still apply in memory
                // for this session.
                persistent.Store(data);
            }
            catch (PersistentFailedException e)
            {
                Log.Error(e);
            }

            // An empty property name tells bindings that every property may have changed.
            RaisePropertyChanged(string.Empty);
        }

        public class Data
        {
            public FileFormat SelectedExportFormat { get; set; }

            public string ExportFilename { get; set; }

            public bool EncryptExportFile { get; set; }
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.Export
{
    /// <summary>
    /// Appends each newly saved test to one export file.
    /// </summary>
    public interface IAutomaticExportService : INotifyPropertyChanged
    {
        FileFormat SelectedExportFormat { get; set; }

        string ExportFilename { get; set; }

        bool EncryptExportFile { get; set; }

        /// <exception cref="System.ArgumentNullException">No export file is set.</exception>
        void Export(IEnumerable<Test> tests);
    }
}

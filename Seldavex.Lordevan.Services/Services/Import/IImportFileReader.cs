using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// Reads the patients of an import file of one format.
    /// </summary>
    public interface IImportFileReader
    {
        FileFormat Format { get; }

        /// <exception cref="System.Exception">The file cannot be read or is not of this format.</exception>
        IList<PatientRecord> Read(string fileName);
    }
}

/*
 * Exports settings by asking the configuration lists to collect the chosen parts, then saving the
 * result straight to the named file.
 */
using Seldavex.Lordevan.Services.Import;

namespace Seldavex.Lordevan.Services.Export
{
    /// <summary>
    /// Writes the chosen parts of the program's settings to a settings file.
    /// </summary>
    public class ConfigurationExportService
    {
        private readonly ConfigurationLists configurationLists;

        public ConfigurationExportService(ConfigurationLists configurationLists)
        {
            this.configurationLists = configurationLists;
        }

        public void Export(string fileName, bool deviceSettings, bool patientFields, bool patientDetailFields, Enumerations.Configuration[] configurations)
        {
            // The flags and the configuration array choose which parts Read collects. The service
            // keeps nothing between calls.
            configurationLists.Read(deviceSettings, patientFields, patientDetailFields, configurations).Save(fileName);
        }
    }
}

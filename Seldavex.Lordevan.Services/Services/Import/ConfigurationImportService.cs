using System.Collections.Generic;
using System.Linq;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// Replaces the program's settings by the chosen parts of a settings file.
    /// </summary>
    public class ConfigurationImportService
    {
        private readonly ConfigurationLists configurationLists;

        public ConfigurationImportService(ConfigurationLists configurationLists)
        {
            this.configurationLists = configurationLists;
        }

        public static ConfigurationImportContent GetConfigurationFileContent(string fileName)
        {
            var file = ConfigurationFile.Load(fileName);
            return new ConfigurationImportContent
            {
                AreDeviceSettingsIncluded = file.DeviceOptions != null,
                ArePatientFieldsIncluded = file.PatientFields != null,
                ArePatientDetailFieldsIncluded = file.PatientDetailFields != null,
                IncludedConfigurations = file.IncludedConfigurations.ToList()
            };
        }

        public ConfigurationImportResult Import(string fileName, bool deviceSettings, bool patientFields, bool patientDetailFields, Enumerations.Configuration[] configurations)
        {
            return new ConfigurationImportResult
            {
                Entries = configurationLists.Apply(ConfigurationFile.Load(fileName), deviceSettings, patientFields, patientDetailFields, configurations)
            };
        }
    }

    public class ConfigurationImportContent
    {
        public bool AreDeviceSettingsIncluded { get; set; }

        public bool ArePatientFieldsIncluded { get; set; }

        public bool ArePatientDetailFieldsIncluded { get; set; }

        public List<Enumerations.Configuration> IncludedConfigurations { get; set; }
    }

    /// <summary>
    /// The outcome of a settings import, handed to the result dialog under NavigationParameterKey.
    /// </summary>
    public class ConfigurationImportResult
    {
        public static string NavigationParameterKey => nameof(ConfigurationImportResult);

        public List<ConfigurationImportResultEntry> Entries { get; set; }
    }

    /// <summary>
    /// One imported part: its name, how many entries it brought, or why it failed.
    /// </summary>
    public class ConfigurationImportResultEntry
    {
        public string Name { get; set; }

        public int ImportedCount { get; set; }

        public string ErrorMessage { get; set; }
    }
}

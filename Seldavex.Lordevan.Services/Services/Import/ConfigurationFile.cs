/*
 * Moves program settings to and from a settings file. ConfigurationFile is the XML shape, loaded
 * and saved through the XmlSerializer wrapper, and it reaches each configuration list by
 * reflection on the property of the same name. ConfigurationLists holds the live services. Read
 * copies the chosen parts into a new file. Apply writes a file's parts back in a set order (device
 * options, patient fields, patient detail fields, then the chosen lists in array order) and
 * records one result entry for each part it tries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// A settings file (.hsim) as XML: the device options, the patient fields, the patient detail
    /// fields and the configuration lists, each one only if it was exported (arrays, which stay null when absent). A list property is
    /// named after its <see cref="Enumerations.Configuration"/>.
    /// </summary>
    public class ConfigurationFile
    {
        public DeviceOptions DeviceOptions { get; set; }
        public PatientField[] PatientFields { get; set; }
        public PatientDetailField[] PatientDetailFields { get; set; }
        public Screener[] Screeners { get; set; }
        public Facility[] Facility { get; set; }
        public PhysicianDescription[] Physician { get; set; }
        public RiskFactorDescription[] RiskFactors { get; set; }
        public EthnicityDescription[] Ethnicity { get; set; }
        public LanguageDescription[] Language { get; set; }
        public InsuranceDescription[] Insurance { get; set; }
        public RaceDescription[] Race { get; set; }
        public NurseryTypeDescription[] NurseryType { get; set; }
        public EducationLevelDescription[] EducationLevel { get; set; }
        public RelationshipDescription[] Relationship { get; set; }

        public static ConfigurationFile Load(string fileName) => new XmlSerializer<ConfigurationFile>(new File(fileName, new FileAccess())).Restore();

        public void Save(string fileName) => new XmlSerializer<ConfigurationFile>(new File(fileName, new FileAccess())).Store(this);

        /// <summary>
        /// XmlIgnore keeps this computed view out of the XML, so only the stored parts are written
        /// and read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IEnumerable<Enumerations.Configuration> IncludedConfigurations
            => Enum.GetValues(typeof(Enumerations.Configuration)).Cast<Enumerations.Configuration>().Where(c => GetList(c) != null);

        /// <summary>
        /// Each Configuration value must have a property with exactly its name; otherwise
        /// GetProperty gives null and the call throws.
        /// </summary>
        internal object GetList(Enumerations.Configuration configuration) => typeof(ConfigurationFile).GetProperty($"{configuration}").GetValue(this);

        /// <summary>
        /// The value must be an array of that property's element type, or SetValue throws.
        /// </summary>
        internal void SetList(Enumerations.Configuration configuration, object list) => typeof(ConfigurationFile).GetProperty($"{configuration}").SetValue(this, list);
    }

    /// <summary>
    /// The program's settings a settings file holds: read them into a file and replace them by a
    /// file's.
    /// </summary>
    public class ConfigurationLists
    {
        private readonly DeviceOptionsService deviceOptionsService;
        private readonly ListService<PatientField> patientFields;
        private readonly ListService<PatientDetailField> patientDetailFields;
        /// <summary>
        /// For each list configuration, Item1 returns the current items as an array, and Item2
        /// replaces the list with a given array and returns its length. A configuration missing
        /// from this map throws KeyNotFoundException in Read and Apply.
        /// </summary>
        private readonly Dictionary<Enumerations.Configuration, Tuple<Func<object>, Func<object, int>>> lists;

        public ConfigurationLists(DeviceOptionsService deviceOptionsService, ListService<PatientField> patientFields, ListService<PatientDetailField> patientDetailFields,
            ListService<Screener> screeners, ListService<Facility> facilities, ListService<PhysicianDescription> physicians,
            ListService<RiskFactorDescription> riskFactors, ListService<EthnicityDescription> ethnicities, ListService<LanguageDescription> languages,
            ListService<InsuranceDescription> insurances, ListService<RaceDescription> races, ListService<NurseryTypeDescription> nurseryTypes,
            ListService<EducationLevelDescription> educationLevels, ListService<RelationshipDescription> relationships)
        {
            this.deviceOptionsService = deviceOptionsService;
            this.patientFields = patientFields;
            this.patientDetailFields = patientDetailFields;
            lists = new Dictionary<Enumerations.Configuration, Tuple<Func<object>, Func<object, int>>>
            {
                { Enumerations.Configuration.Screeners, Entry(screeners) },
                { Enumerations.Configuration.Facility, Entry(facilities) },
                { Enumerations.Configuration.Physician, Entry(physicians) },
                { Enumerations.Configuration.RiskFactors, Entry(riskFactors) },
                { Enumerations.Configuration.Ethnicity, Entry(ethnicities) },
                { Enumerations.Configuration.Language, Entry(languages) },
                { Enumerations.Configuration.Insurance, Entry(insurances) },
                { Enumerations.Configuration.Race, Entry(races) },
                { Enumerations.Configuration.NurseryType, Entry(nurseryTypes) },
                { Enumerations.Configuration.EducationLevel, Entry(educationLevels) },
                { Enumerations.Configuration.Relationship, Entry(relationships) }
            };
        }

        public ConfigurationFile Read(bool deviceSettings, bool patientFieldList, bool patientDetailFieldList, Enumerations.Configuration[] configurations)
        {
            // A part that is not chosen stays null, and a null part counts as not included, as
            // IncludedConfigurations and the checks in Apply show.
            var file = new ConfigurationFile
            {
                DeviceOptions = deviceSettings ? deviceOptionsService.DeviceOptions : null,
                PatientFields = patientFieldList ? patientFields.Items.ToArray() : null,
                PatientDetailFields = patientDetailFieldList ? patientDetailFields.Items.ToArray() : null
            };
            foreach (var configuration in configurations)
            {
                // A configuration listed twice is just set twice with the same array.
                file.SetList(configuration, lists[configuration].Item1());
            }

            return file;
        }

        /// <summary>
        /// Replaces each chosen part the file holds; a part that fails is reported with its error
        /// and the others are still replaced.
        /// </summary>
        public List<ConfigurationImportResultEntry> Apply(ConfigurationFile file, bool deviceSettings, bool patientFieldList, bool patientDetailFieldList, Enumerations.Configuration[] configurations)
        {
            var entries = new List<ConfigurationImportResultEntry>();
            // A part is replaced only when it was chosen and the file holds it; other parts get no
            // result entry.
            if (deviceSettings && file.DeviceOptions != null)
            {
                Import(entries, "DeviceSettings", () =>
                {
                    // Every writable public property is copied onto the service's existing options
                    // object instead of swapping the object, so anything holding that object keeps
                    // it.
                    foreach (var property in typeof(DeviceOptions).GetProperties().Where(p => p.CanWrite))
                    {
                        property.SetValue(deviceOptionsService.DeviceOptions, property.GetValue(file.DeviceOptions));
                    }

                    // The device options count as one imported entry.
                    return 1;
                });
            }

            if (patientFieldList && file.PatientFields != null)
            {
                Import(entries, "PatientFields", () => Replace(patientFields, file.PatientFields));
            }

            if (patientDetailFieldList && file.PatientDetailFields != null)
            {
                Import(entries, "PatientDetailFields", () => Replace(patientDetailFields, file.PatientDetailFields));
            }

            // Chosen lists that the file lacks are skipped without an entry.
            foreach (var configuration in configurations.Where(c => file.GetList(c) != null))
            {
                Import(entries, $"{configuration}", () => lists[configuration].Item2(file.GetList(configuration)));
            }

            return entries;
        }

        private static void Import(List<ConfigurationImportResultEntry> entries, string name, Func<int> import)
        {
            var entry = new ConfigurationImportResultEntry { Name = name };
            try
            {
                // Any exception from the part is caught here, so a failing part keeps
                // ImportedCount at 0 and records its message, and Apply moves on to the next part.
                entry.ImportedCount = import();
            }
            catch (Exception e)
            {
                entry.ErrorMessage = e.Message;
            }

            // The entry is added on success and failure alike, so the result shows every part that
            // was tried.
            entries.Add(entry);
        }

        private static int Replace<T>(ListService<T> listService, T[] items) where T : INotifyPropertyChanged
        {
            // For example, a file with 5 screeners replaces the whole screener list and reports 5.
            listService.OverWrite(items.ToList());
            return items.Length;
        }

        /// <summary>
        /// The pair closes over one list service, so the dictionary can hold lists of different
        /// element types as object-typed functions; Item2's cast fails for an array of another
        /// type.
        /// </summary>
        private static Tuple<Func<object>, Func<object, int>> Entry<T>(ListService<T> listService) where T : INotifyPropertyChanged
            => Tuple.Create<Func<object>, Func<object, int>>(() => listService.Items.ToArray(), list => Replace(listService, (T[])list));
    }
}

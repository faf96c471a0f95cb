using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Import
{
    public class SettingsFileTests
    {
        private readonly string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Settings.hsim");

        private static ListService<T> List<T>(params T[] items) where T : System.ComponentModel.INotifyPropertyChanged
            => new ListService<T>(new StaticValueProvider<List<T>>(items.ToList()));

        private static ConfigurationLists Settings(bool loginEnabled, params Facility[] facilities)
            => new ConfigurationLists(new DeviceOptionsService(new StaticValueProvider<DeviceOptions>(new DeviceOptions { LoginEnabled = loginEnabled })),
                List(new PatientField { Field = PatientFieldEnum.Ethnicity, IsMandatory = loginEnabled }), List<PatientDetailField>(),
                List(new Screener { Id = "Anna" }), List(facilities), List<PhysicianDescription>(), List<RiskFactorDescription>(),
                List<EthnicityDescription>(), List<LanguageDescription>(), List<InsuranceDescription>(), List<RaceDescription>(),
                List<NurseryTypeDescription>(), List<EducationLevelDescription>(), List<RelationshipDescription>());

        [Fact]
        public void ExportedSettingsAreImportedBack()
        {
            new ConfigurationExportService(Settings(true, new Facility { Code = "N1", Text = "North" }))
                .Export(file, true, true, false, new[] { Configuration.Facility, Configuration.Screeners });
            var target = Settings(false);

            var content = ConfigurationImportService.GetConfigurationFileContent(file);
            var result = new ConfigurationImportService(target).Import(file, true, true, true, new[] { Configuration.Facility });

            Assert.Equal(new[] { true, true, false }, new[] { content.AreDeviceSettingsIncluded, content.ArePatientFieldsIncluded, content.ArePatientDetailFieldsIncluded });
            Assert.Equal(new[] { Configuration.Screeners, Configuration.Facility }, content.IncludedConfigurations);
            Assert.Equal(new[] { "DeviceSettings:1", "PatientFields:1", "Facility:1" }, result.Entries.Select(e => $"{e.Name}:{e.ImportedCount}"));
            var imported = target.Read(true, true, false, new[] { Configuration.Facility, Configuration.Screeners });
            Assert.True(imported.DeviceOptions.LoginEnabled);
            Assert.True(imported.PatientFields.Single().IsMandatory);
            Assert.Equal("N1 North", string.Join(";", imported.Facility.Select(f => $"{f.Code} {f.Text}")));
            Assert.Equal("Anna", imported.Screeners.Single().Id);
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Configuration;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Gdt;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Utilities;
using Xunit;
using File = Seldavex.Lordevan.Utilities.File;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;

namespace Lordevan.Tests.Services
{
    public class ServiceRulesTests
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        private IPersistent<T> Persistent<T>(string name) => new XmlSerializer<T>(new File(Path.Combine(folder, name), new FileAccess()));

        private static string GdtLine(string field, string content) => $"{9 + content.Length:000}{field}{content}\r\n";

        [Fact]
        public void AGdtFileHandsOverThePatientIdOfANewExaminationRequestOnly()
        {
            var file = Path.Combine(folder, "request.gdt");
            System.IO.File.WriteAllText(file, GdtLine("8000", "6302") + GdtLine("8100", "00051") + GdtLine("3000", "P-7") + GdtLine("3101", "Doe"));
            GdtService.LoadInformation(file);
            Assert.Equal((GdtInformationType.S6302, "P-7"), (GdtService.InformationType, GdtService.PatientId));

            GdtService.Reset();
            Assert.Equal((GdtInformationType.None, null), (GdtService.InformationType, GdtService.PatientId));
            System.IO.File.WriteAllText(file, GdtLine("8000", "6301") + GdtLine("3000", "P-8"));
            GdtService.LoadInformation(file);
            Assert.Equal(GdtInformationType.None, GdtService.InformationType);
        }

        [Fact]
        public void ANewDefaultRiskFactorIsIntroducedOnceAndARemovedOneStaysRemoved()
        {
            var riskFactors = Persistent<List<RiskFactorDescription>>("risk.xml");
            var introduced = Persistent<List<CodeTextBase>>("introduced.xml");
            riskFactors.Store(new List<RiskFactorDescription> { new RiskFactorDescription { Text = "A" }, new RiskFactorDescription { Text = "Own" } });
            introduced.Store(new List<CodeTextBase> { new CodeTextBase { Text = "A" }, new CodeTextBase { Text = "B" } });
            var defaults = new[] { "A", "B", "C" }.Select(t => new RiskFactorDescription { Text = t }).ToList();
            var introducedList = new IntroducedRiskFactorListService(introduced);

            var service = new RiskFactorDefaultingListService(riskFactors, defaults, introducedList);

            Assert.Equal(new[] { "A", "Own", "C" }, service.Items.Select(i => i.Text));
            Assert.Equal(new[] { "A", "B", "C" }, introducedList.Items.Select(i => i.Text));
            service.RestoreDefaults();
            Assert.Equal(new[] { "A", "B", "C" }, service.Items.Select(i => i.Text));
        }

        [Fact]
        public void DetailFieldsAreMandatoryOnlyForWhatTheCreateDialogDoesNotAsk()
        {
            var fields = new PatientFieldListService(Persistent<List<PatientField>>("fields.xml"), new PatientFieldsService(Persistent<PatientFields>("patientFields.xml")));
            var detailFields = new PatientDetailFieldListService(Persistent<List<PatientDetailField>>("details.xml"), fields);
            PatientDetailField Field(PatientDetailFieldEnum field) => detailFields.Items.Single(f => f.Field == field);
            Assert.False(detailFields.AreDetailFieldsMandatory());

            Field(PatientDetailFieldEnum.BirthDate).IsMandatory = true;
            Field(PatientDetailFieldEnum.LastName).IsMandatory = true;
            Assert.False(detailFields.AreDetailFieldsMandatory());
            fields.SetIsMandatory(PatientFieldEnum.LastName, false, false);
            Assert.True(detailFields.AreDetailFieldsMandatory());

            Field(PatientDetailFieldEnum.LastName).IsMandatory = false;
            Field(PatientDetailFieldEnum.MothersADA).IsMandatory = true;
            Assert.True(detailFields.AreDetailFieldsMandatory());
            Assert.Equal(9, detailFields.MotherInformationFields.Count());
            Field(PatientDetailFieldEnum.MothersADA).IsMandatory = false;
            detailFields.MotherInformationFields.ToList().ForEach(f => f.IsVisible = false);
            Assert.False(detailFields.AreMotherInformationVisible || detailFields.AreDetailFieldsMandatory());
        }
    }
}

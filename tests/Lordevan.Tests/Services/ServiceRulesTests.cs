/*
 * Checks two list rules over settings stored as XML files in the test's folder. Default risk
 * factors are merged into the stored list once each, tracked by a persisted list of those already
 * introduced. Detail fields count as mandatory only where the patient fields asked when creating a
 * patient do not already demand the value. Mother information fields, once all hidden, no longer
 * show.
 */
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Configuration;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Services
{
    public class ServiceRulesTests : TempFolderTests
    {
        [Fact]
        public void ANewDefaultRiskFactorIsIntroducedOnceAndARemovedOneStaysRemoved()
        {
            var riskFactors = Persistent<List<RiskFactorDescription>>("risk.xml");
            var introduced = Persistent<List<CodeTextBase>>("introduced.xml");
            riskFactors.Store(new List<RiskFactorDescription> { new RiskFactorDescription { Text = "A" }, new RiskFactorDescription { Text = "Own" } });
            introduced.Store(new List<CodeTextBase> { new CodeTextBase { Text = "A" }, new CodeTextBase { Text = "B" } });
            var defaults = new[] { "A", "B", "C" }.Select(t => new RiskFactorDescription { Text = t }).ToList();
            var introducedList = new IntroducedRiskFactorListService(introduced);

            // A is stored and introduced. Own is the user's own entry and is kept. B was
            // introduced but is no longer stored, so it counts as removed and is not restored.
            // Only C is new, so it is appended and added to the introduced list.
            var service = new RiskFactorDefaultingListService(riskFactors, defaults, introducedList);

            Assert.Equal(new[] { "A", "Own", "C" }, service.Items.Select(i => i.Text));
            Assert.Equal(new[] { "A", "B", "C" }, introducedList.Items.Select(i => i.Text));
        }

        [Fact]
        public void DetailFieldsAreMandatoryOnlyForWhatTheCreateDialogDoesNotAsk()
        {
            var fields = new PatientFieldListService(Persistent<List<PatientField>>("fields.xml"), new PatientFieldsService(Persistent<PatientFields>("patientFields.xml")));
            var detailFields = new PatientDetailFieldListService(Persistent<List<PatientDetailField>>("details.xml"), fields);
            PatientDetailField Field(PatientDetailFieldEnum field) => detailFields.Items.Single(f => f.Field == field);
            Assert.False(detailFields.AreDetailFieldsMandatory());

            // With the default patient fields these two add nothing, so the result stays false.
            Field(PatientDetailFieldEnum.BirthDate).IsMandatory = true;
            Field(PatientDetailFieldEnum.LastName).IsMandatory = true;
            Assert.False(detailFields.AreDetailFieldsMandatory());
            // Once LastName is no longer mandatory at creation, a mandatory detail LastName has to
            // be asked separately, which turns the result true.
            fields.SetIsMandatory(PatientFieldEnum.LastName, false, false);
            Assert.True(detailFields.AreDetailFieldsMandatory());

            Field(PatientDetailFieldEnum.LastName).IsMandatory = false;
            Field(PatientDetailFieldEnum.MothersADA).IsMandatory = true;
            // MothersADA alone is enough to make the detail fields mandatory.
            Assert.True(detailFields.AreDetailFieldsMandatory());
            Assert.Equal(9, detailFields.MotherInformationFields.Count());
            Field(PatientDetailFieldEnum.MothersADA).IsMandatory = false;
            detailFields.MotherInformationFields.ToList().ForEach(f => f.IsVisible = false);
            // BirthDate is still mandatory here, yet the result is false, as it was before
            // LastName changed, because the creation fields cover it. Hiding all nine mother
            // fields makes AreMotherInformationVisible false.
            Assert.False(detailFields.AreMotherInformationVisible || detailFields.AreDetailFieldsMandatory());
        }
    }
}

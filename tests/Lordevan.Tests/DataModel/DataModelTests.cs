using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using Xunit;
using File = Seldavex.Lordevan.Utilities.File;
using FileAccess = Seldavex.Lordevan.Utilities.FileAccess;

namespace Lordevan.Tests.DataModel
{
    public class DataModelTests
    {
        [Fact]
        public void EditingADeepCopyLeavesTheTestAlone()
        {
            var patient = new PatientRecord();
            var test = new Test { Screener = "Ann", Side = EarSide.Left, RawData = new byte[] { 1, 2 }, PatientRecord = patient };
            var notified = false;
            test.PropertyChanged += (_, __) => notified = true;

            var copy = test.DeepCopy();
            copy.Screener = "Bob";
            copy.RawData[0] = 9;
            copy.IsSelected = true;

            Assert.Equal("Ann", test.Screener);
            Assert.Equal(1, test.RawData[0]);
            Assert.False(test.IsSelected);
            Assert.False(notified);
            Assert.Equal(EarSide.Left, copy.Side);
            Assert.Same(patient, copy.PatientRecord);
        }

        [Fact]
        public void StoredSettingsComeBackAsTheyWere()
        {
            var signed = new byte[] { 2, 0, 7 }.AsHashed();
            var protocol = RoundTrip(new List<Protocol>
            {
                new Protocol
                {
                    Name = "P1", RawBytes = signed.ProtocolBytes(), Hash = signed.HashBytes(), IsActive = true,
                    DspCommands = { new Protocol.DspCommand { Id = 0x601, Parameters = new byte[24] } }
                }
            })[0];
            var facility = RoundTrip(new List<Facility> { new Facility { Text = "North", IsInpatient = true } })[0];
            var field = RoundTrip(new List<PatientDetailField> { new PatientDetailField { Field = PatientDetailFieldEnum.BirthDate, IsMandatory = true } })[0];

            Assert.True(protocol.IsSigned);
            Assert.True(protocol.IsActive);
            Assert.Equal(0x601, protocol.DspCommands[0].Id);
            Assert.Equal("North", facility.Name);
            Assert.True(facility.IsInpatient);
            Assert.Equal(PatientDetailFieldEnum.BirthDate, field.Field);
            Assert.True(field.IsMandatory);
        }

        [Fact]
        public void AnUnsupportedCultureGetsTheFallbackTexts()
        {
            Assert.Contains(TranslationHelper.FallbackCulture, TranslationHelper.SupportedCultures);
            Assert.Equal("Yes", Strings.ResourceManager.GetString(nameof(Strings.Yes), new CultureInfo("fr-FR")));
        }

        private static T RoundTrip<T>(T item)
        {
            var path = Path.GetTempFileName();
            try
            {
                var persistent = new XmlSerializer<T>(new File(path, new FileAccess()));
                persistent.Store(item);
                return persistent.Restore();
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }
    }
}

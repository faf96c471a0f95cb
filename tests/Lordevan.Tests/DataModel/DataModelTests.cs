/*
 * Checks two data model behaviours: a deep copy of a Test is independent of its source, and a
 * protocol stored through a persisted list comes back signed with its commands.
 */
using System.Collections.Generic;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.DataModel
{
    public class DataModelTests : TempFolderTests
    {
        [Fact]
        public void EditingADeepCopyLeavesTheTestAlone()
        {
            var patient = new PatientRecord();
            var test = new Test { Screener = "Ann", Side = EarSide.Left, RawData = new byte[] { 1, 2 }, PatientRecord = patient };
            var notified = false;
            test.PropertyChanged += (_, __) => notified = true;

            // The copy has its own RawData array and its own selection and raises nothing on the
            // original, yet it still points at the same PatientRecord.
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
        public void AStoredProtocolKeepsItsSignatureAndCommands()
        {
            // The raw bytes and the hash both come from this one AsHashed value.
            var signed = new byte[] { 2, 0, 7 }.AsHashed();
            var persistent = Persistent<List<Protocol>>();
            persistent.Store(new List<Protocol>
            {
                new Protocol
                {
                    Name = "P1", RawBytes = signed.ProtocolBytes(), Hash = signed.HashBytes(), IsActive = true,
                    DspCommands = { new Protocol.DspCommand { Id = 0x601, Parameters = new byte[24] } }
                }
            });

            // After the round trip through the persisted list, the protocol must still report
            // IsSigned and keep its active flag and DSP command Id.
            var protocol = persistent.Restore()[0];

            Assert.True(protocol.IsSigned);
            Assert.True(protocol.IsActive);
            Assert.Equal(0x601, protocol.DspCommands[0].Id);
        }
    }
}

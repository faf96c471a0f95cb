/*
 * Tests the protocol and option view models of the devices module. A helper writes protocol files
 * in the binary layout the import reads and signs them. The tests run those files through the
 * protocols view model's import, through ProtocolAssist.Load and through DSP command parsing,
 * checking which files are accepted or refused and which details are read for each test method.
 * The last test checks that switching ethnicities off also takes away the ethnicity field's
 * mandatory flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Devices.ErisProtocols;
using Seldavex.Lordevan.Modules.Devices.ViewModels;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Utilities;
using Xunit;
using static Lordevan.Tests.TestHelpers;
using Strings = Seldavex.Lordevan.Translations.Properties.Strings;

namespace Lordevan.Tests.Devices
{
    public class DevicesTests : TempFolderTests
    {
        /// <summary>
        /// Each entry is a command id and its parameter words. ProtocolFile pads every command to
        /// 24 bytes, so words that are not given are zero.
        /// </summary>
        private static readonly (ushort, ushort[])[] Teoae =
        {
            (0x6C0, new ushort[] { 0, 1, 100, 1000, 0, 0, 0, 0, 0, 3, 0, 800 }),
            (0x6C4, new ushort[] { 0, 0, 0, 0, 120 }),
            (0x6C1, new ushort[] { 1, 0, 0, 1, 65, 0, 0, 2000 }),
        };

        /// <summary>
        /// Values such as 55 | 65 &lt;&lt; 8 put two bytes into one word. BlockCopy writes the
        /// words in machine byte order, so on a little-endian machine 55 comes before 65 in the
        /// parameter bytes.
        /// </summary>
        private static readonly (ushort, ushort[])[] Dpoae =
        {
            (0x601, new ushort[] { 65, 10 << 8, 122, 4, 55 | 65 << 8 }),
            (0x602, new ushort[] { 2000, 250 | 6 << 8, 0, 1 }),
        };

        private static readonly (ushort, ushort[])[] Abr = { (0x681, new ushort[] { 1000, 2 << 8, 0, 0, 0, 0, 0, 0, 500 }) };

        /// <summary>
        /// A protocol file as the import reads it: version, name, reserved bytes and the commands
        /// (each an id and 24 parameter bytes, given as 16-bit words), signed with the Utilities' key.
        /// </summary>
        private static byte[] ProtocolFile(ushort version, string name, params (ushort Id, ushort[] Words)[] commands)
        {
            var stream = new MemoryStream();
            // With Encoding.Unicode, Write(string) puts a length prefix before the name and then
            // writes the name as UTF-16. Disposing the writer closes the MemoryStream, but ToArray
            // still works on a closed stream.
            using (var writer = new BinaryWriter(stream, Encoding.Unicode))
            {
                // The version is a ushort, so it takes two bytes.
                writer.Write(version);
                writer.Write(name);
                // The 3 is written through the int overload, so it takes four bytes, and three
                // zero bytes follow it.
                writer.Write(3);
                writer.Write(new byte[3]);
                foreach (var (id, words) in commands)
                {
                    var parameters = new byte[24];
                    // BlockCopy counts bytes, so 12 words fill all 24 bytes, as in the first TEOAE
                    // command.
                    Buffer.BlockCopy(words, 0, parameters, 0, words.Length * 2);
                    // Every command takes 26 bytes: a two-byte id followed by its parameters.
                    writer.Write(id);
                    writer.Write(parameters);
                }
            }

            return stream.ToArray().AsHashed();
        }

        /// <summary>
        /// Imports the file through the protocols view model; gives the message shown, if any.
        /// </summary>
        private string Import(ListService<Protocol> protocols, byte[] file)
        {
            // The file dialog stub hands back this path when the view model asks for a file.
            var path = Path.Combine(Folder, "protocol.hpd");
            System.IO.File.WriteAllBytes(path, file);
            var dialogs = new TestDialogPresenter { File = path };
            // The view model is built without its constructor, and only the fields the import uses
            // are set.
            var viewModel = WithoutConstructor<ProtocolsViewModel>(("protocolListService", protocols), ("dialogPresenter", dialogs), ("protocolDirectory", new ProtocolDirectory()));
            Call(viewModel, "ImportProtocol");
            // The first entry in Shown is passed over. The one after it, if any, is the message
            // returned, and null means nothing else was shown.
            return dialogs.Shown.Skip(1).SingleOrDefault();
        }

        [Fact]
        public void SignedProtocolIsImportedAtTheTop()
        {
            var protocols = new ListService<Protocol>(Persistent<List<Protocol>>());
            // An existing protocol is added first so the test can show that the import goes in
            // above it.
            protocols.Items.Add(new Protocol { Name = "Older" });

            Assert.Null(Import(protocols, ProtocolFile(1, "Newborn TE", Teoae)));

            var protocol = protocols.Items[0];
            Assert.Equal(("Newborn TE", (ushort)1, TestMethod.TEOAE, 3), (protocol.Name, protocol.Version, protocol.TestMethod, protocol.DspCommands.Count));
            Assert.True(protocol.IsSigned);
        }

        [Fact]
        public void TamperedTooNewOrAlreadyImportedProtocolIsRefused()
        {
            var protocols = new ListService<Protocol>(Persistent<List<Protocol>>());
            protocols.Items.Add(new Protocol { Name = "Newborn TE" });
            var tampered = ProtocolFile(2, "Other", Teoae);
            // Byte 10 falls inside the UTF-16 name "Other": two bytes of version, one byte of
            // length prefix, then ten bytes of name. Flipping it after signing makes the signature
            // fail.
            tampered[10] ^= 1;

            Assert.Equal("Unable to verify the protocol's signature.", Import(protocols, tampered));
            // Version 3 is refused, and the message is formatted with that version.
            Assert.Equal(string.Format(Strings.Protocol_LoadErrorMessage, 3), Import(protocols, ProtocolFile(3, "Other", Teoae)));
            // This file would otherwise be accepted; it is refused only because its name matches
            // the protocol already in the list.
            Assert.Equal(Strings.ProtocolsView_Error_ProtocolAlreadyAdded, Import(protocols, ProtocolFile(2, "Newborn TE", Teoae)));
            Assert.Single(protocols.Items);
        }

        /// <summary>
        /// Each row gives the commands, the test method expected from them, the item values joined
        /// by "|", and the first table row, which is null for ABR because it has no table.
        /// </summary>
        public static IEnumerable<object[]> Methods => new[]
        {
            new object[] { Teoae, TestMethod.TEOAE, "Norm click|100|100|80|12|3/1", "2.0 kHz|6.5 dB|Yes|" },
            new object[] { Dpoae, TestMethod.DPOAE, "65/55|1.22|65/55|4", "2.0 kHz|6.0 dB|-6.0 dB|Yes" },
            new object[] { Abr, TestMethod.ABR, "Click|0|500|100", null },
        };

        [Theory]
        [MemberData(nameof(Methods))]
        public void ProtocolIsParsedIntoTheDetailsOfItsTestMethod((ushort, ushort[])[] commands, TestMethod method, string items, string firstRow)
        {
            // With the invariant culture, decimals are written as "2.0" and "6.5" whatever the
            // machine's settings are.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var path = Path.Combine(Folder, "protocol.hpd");
            System.IO.File.WriteAllBytes(path, ProtocolFile(1, "P", commands));

            var protocol = ProtocolAssist.Load(path);
            var data = protocol.ParseDspCommands();

            Assert.Equal(method, protocol.TestMethod);
            Assert.Equal(items, string.Join("|", data.Items.Select(item => item.Value)));
            // When there is no table, the row is null and the expected value must be null too.
            var row = data.Table?.Rows.First();
            Assert.Equal(firstRow, row == null ? null : $"{row.Item1}|{row.Item2}|{row.Item3}|{row.Item4}");
        }

        [Fact]
        public void SwitchingEthnicitiesOffClearsTheEthnicityFieldsMandatoryFlag()
        {
            var fields = new PatientFieldListService(Persistent<List<PatientField>>(), new PatientFieldsService(Persistent<PatientFields>()));
            var options = new OptionsViewModel(new DeviceOptionsService(Persistent<DeviceOptions>()), fields) { AreEthnicitiesEnabled = true };
            // The field is made mandatory while ethnicities are enabled.
            fields.SetIsMandatory(PatientFieldEnum.Ethnicity, true, true);

            // Turning the option off changes both the stored device option and the patient field's
            // mandatory flag.
            options.AreEthnicitiesEnabled = false;

            Assert.False(options.DeviceOptionsService.DeviceOptions.EthnicitiesEnabled);
            Assert.False(fields.IsMandatory(PatientFieldEnum.Ethnicity));
        }
    }
}

/*
 * Reads a signed protocol file and parses its payload into a Protocol with a version, a name and a
 * list of DSP commands. It then classifies the protocol as TEOAE, DPOAE or ABR by which key
 * command IDs are present. ParseDspCommands later turns the command list into display data:
 * labelled information items and, for TEOAE and DPOAE, a table of frequency rows. Each value comes
 * from a fixed byte offset in one command's Parameters. Load must run first, because it sets the
 * TestMethod that the parser switches on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Devices.DeviceInterface.Info;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using IA.Common.CommonTools.MarshalTools;
using Strings = Seldavex.Lordevan.Translations.Properties.Strings;

namespace Seldavex.Lordevan.Modules.Devices.ErisProtocols
{
    internal static class ProtocolAssist
    {
        public static Protocol Load(string filename)
        {
            var rawBytes = System.IO.File.ReadAllBytes(filename);
            // The hash comes from the file as read, while parsing uses the ProtocolBytes result.
            // RawBytes is also given that result, not the array read from disk.
            var bytes = rawBytes.ProtocolBytes();
            var hash = rawBytes.HashBytes();
            // The signature is checked before any parsing, so a file that fails the check is never
            // read further.
            if (!bytes.IsHashed(hash))
            {
                throw new Exception("Unable to verify the protocol's signature.");
            }
            using var mstream = new MemoryStream(bytes);
            using var binaryReader = new BinaryReader(mstream, Encoding.Unicode);
            // BinaryReader reads multi-byte numbers little-endian, so the version is the first two
            // bytes in that order.
            var version = binaryReader.ReadUInt16();
            // Versions 0 through 2 are accepted. Anything newer is rejected instead of being read
            // with the older layout.
            if (version > 2)
            {
                throw new Exception(string.Format(Strings.Protocol_LoadErrorMessage, version));
            }
            // ReadString reads a length-prefixed string, and the reader uses UTF-16 as set by
            // Encoding.Unicode.
            var protocol = new Protocol { Version = version, Name = binaryReader.ReadString(), RawBytes = bytes, Hash = hash };
            // A negative count makes ReadBytes throw. A count past the end returns fewer bytes and
            // leaves the position at the end, so no commands are read and DetermineTestMethod
            // throws.
            var noOfReservedBytes = binaryReader.ReadInt32();
            // The reserved block is read only to move past it, so the commands start at the
            // correct offset.
            var reservedBytes = binaryReader.ReadBytes(noOfReservedBytes);
            protocol.DspCommands = new List<Protocol.DspCommand>();
            // From here on, the commands are read with ReadStructure over the byte array itself.
            // The reader's stream position is used only once, as the starting point.
            var position = (int)binaryReader.BaseStream.Position;
            // The loop runs to the end of the buffer. If ReadStructure fails on a partial
            // structure at the tail, that exception reaches the import dialog.
            while (position < bytes.Length)
            {
                // The loop ends only if ReadStructure moves position forward through the ref
                // argument.
                var dspCommand = MarshalHelper.ReadStructure<Protocol.DspCommand>(bytes, ref position);
                protocol.DspCommands.Add(dspCommand);
            }
            // Classification only checks that one key command exists, so a protocol can load here
            // and still fail later in the method-specific parser.
            protocol.TestMethod = DetermineTestMethod(protocol.DspCommands);
            return protocol;
        }

        public static ProtocolData ParseDspCommands(this Protocol protocol)
        {
            // For protocols from Load, the default arm is not reached, because DetermineTestMethod
            // only returns these three values or throws.
            return protocol.TestMethod switch
            {
                TestMethod.TEOAE => protocol.DspCommands.ParseTeoaeDspCommands(),
                TestMethod.DPOAE => protocol.DspCommands.ParseDpoaeDspCommands(),
                TestMethod.ABR => protocol.DspCommands.ParseAbrDspCommands(),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        private static ProtocolData ParseTeoaeDspCommands(this IList<Protocol.DspCommand> dspCommands)
        {
            // Single throws if either command is missing or appears more than once, so such a
            // protocol cannot be displayed.
            var dspCommand6C0 = dspCommands.Single(command => command.Id == 0x6C0);
            // Offsets below are byte positions in Parameters, and BitConverter reads two bytes per
            // ushort in platform byte order. It throws if Parameters ends before offset plus two.
            var dspCommand6C4 = dspCommands.Single(command => command.Id == 0x6C4);
            // The divisions by 10 on ushort and short values are integer divisions, so a stored
            // 1234 becomes 123 before N0 formatting. MaxSNRFrequencies pairs the ushort at offset
            // 18 with the number of 0x6C1 commands whose first ushort is nonzero, giving for
            // example "3/8". The table rows use the same filter, so that count equals the row
            // count.
            return new ProtocolData
            {
                Items = new List<InformationItem>
                {
                    new InformationItem { Description = InformationDescription.Stimulus, Value = ConvertToTeoaeStimuliType(BitConverter.ToUInt16(dspCommand6C0.Parameters, 2)), Unit = InformationUnit.None},
                    new InformationItem { Description = InformationDescription.Duration, Value = (BitConverter.ToUInt16(dspCommand6C0.Parameters, 6) / 10).ToString("N0"), Unit = InformationUnit.µs},
                    new InformationItem { Description = InformationDescription.Repetitions, Value = BitConverter.ToUInt16(dspCommand6C0.Parameters, 4).ToString("N0"), Unit = InformationUnit.Number},
                    new InformationItem { Description = InformationDescription.ClickAmp, Value = (BitConverter.ToUInt16(dspCommand6C0.Parameters, 22) / 10).ToString("N0"), Unit = InformationUnit.dB},
                    new InformationItem { Description = InformationDescription.AnalysisWindow, Value = (BitConverter.ToInt16(dspCommand6C4.Parameters, 8) / 10).ToString("N0"), Unit = InformationUnit.dB},
                    new InformationItem { Description = InformationDescription.MaxSNRFrequencies, Value = $"{BitConverter.ToUInt16(dspCommand6C0.Parameters, 18)}/{dspCommands.Count(command => command.Id == 0x6C1 && BitConverter.ToUInt16(command.Parameters, 0) > 0)}", Unit = InformationUnit.None},
                },
                Table = new InformationTable
                {
                    HeaderRow = new Tuple<string, string, string, string>(Strings.Protocol_TableHeader_Frequency, Strings.Protocol_TableHeader_MinSNR, Strings.Protocol_TableHeader_Mandatory, null),
                    Rows = dspCommands.Where(command => command.Id == 0x6C1).Where(command => BitConverter.ToUInt16(command.Parameters, 0) > 0).Select(command => command.Parameters.ToTeoaeRows())
                }
            };
        }

        private static ProtocolData ParseDpoaeDspCommands(this IList<Protocol.DspCommand> dspCommands)
        {
            // The DPOAE view draws its items from this one command and its table from every 0x602
            // command.
            var dspCommand601 = dspCommands.Single(command => command.Id == 0x601);
            // F1F2 subtracts byte 3 from the ushort at offset 0, so 2000 and 20 show as
            // "2,000/1,980" (group separators depend on culture). LevelRatio divides byte 4 by 100
            // as a double, so 122 shows as "1.22". Index access throws if Parameters has fewer
            // than ten bytes.
            return new ProtocolData
            {
                Items = new List<InformationItem>
                {
                    new InformationItem { Description = InformationDescription.FrequencyF1F2, Value = $"{BitConverter.ToUInt16(dspCommand601.Parameters, 0):N0}/{BitConverter.ToUInt16(dspCommand601.Parameters, 0) - dspCommand601.Parameters[3]:N0}", Unit = InformationUnit.dB},
                    new InformationItem { Description = InformationDescription.LevelRatio, Value = $"{dspCommand601.Parameters[4] / 100d:N2}", Unit = InformationUnit.None},
                    new InformationItem { Description = InformationDescription.F1F2LevelAtControlFrequencyBand, Value = $"{dspCommand601.Parameters[9]}/{dspCommand601.Parameters[8]}", Unit = InformationUnit.None},
                    new InformationItem { Description = InformationDescription.Repetitions, Value = $"{dspCommand601.Parameters[6]:N0}", Unit = InformationUnit.Number},
                },
                Table = new InformationTable
                {
                    HeaderRow = new Tuple<string, string, string, string>(Strings.Protocol_TableHeader_Frequency, Strings.Protocol_TableHeader_MinSNR, Strings.Protocol_TableHeader_MinOAE, Strings.Protocol_TableHeader_Mandatory),
                    Rows = dspCommands.Where(command => command.Id == 0x602).Select(command => command.Parameters.ToDpoaeRows())
                }
            };
        }

        private static ProtocolData ParseAbrDspCommands(this IList<Protocol.DspCommand> dspCommands)
        {
            // The ABR result sets only Items and no Table.
            var dspCommand681 = dspCommands.Single(command => command.Id == 0x681);
            // Parameters[3] is a single byte that widens implicitly to the ushort the converter
            // takes. The duration item at offset 0 divides by 10d, so 123 becomes 12.3 and N0
            // shows "12".
            return new ProtocolData
            {
                Items = new List<InformationItem>
                {
                    new InformationItem { Description = InformationDescription.Stimulus, Value = ConvertToAbrStimuliType(dspCommand681.Parameters[3]), Unit = InformationUnit.None},
                    new InformationItem { Description = InformationDescription.Duration, Value = $"{dspCommand681.Parameters[6]}", Unit = InformationUnit.peSPL},
                    new InformationItem { Description = InformationDescription.Repetitions, Value = $"{BitConverter.ToUInt16(dspCommand681.Parameters, 16):N0}", Unit = InformationUnit.Number},
                    new InformationItem { Description = InformationDescription.StimDurationForTubePhantomTest, Value = $"{BitConverter.ToInt16(dspCommand681.Parameters,0)/10d:N0}", Unit = InformationUnit.us},
                }
            };
        }

        private static Tuple<string, string, string, string> ToDpoaeRows(this byte[] parameters)
        {
            // With a ushort of 2000 at offset 0, the frequency reads "2.0" plus the kHz suffix.
            // The byte at index 2 is promoted to int before 256 is subtracted, so 246 gives -10.0
            // and every byte value gives a result from -256 to -1.
            return new Tuple<string, string, string, string>(
                $"{BitConverter.ToUInt16(parameters, 0) / 1000d:F1}" + Strings.Protocol_kHz,
                $"{parameters[3]:N1}" + Strings.Protocol_dB,
                $"{parameters[2] - 256:N1}" + Strings.Protocol_dB,
                BitConverter.ToUInt16(parameters, 6).ToYesNo());
        }

        private static Tuple<string, string, string, string> ToTeoaeRows(this byte[] parameters)
        {
            // The frequency is at offset 14 and the SNR at offset 8, so 2000 and 65 show as "2.0"
            // kHz and "6.5" dB. The fourth slot is null because the TEOAE header also has only
            // three columns.
            return new Tuple<string, string, string, string>(
                $"{BitConverter.ToUInt16(parameters, 14) / 1000d:F1}" + Strings.Protocol_kHz,
                $"{BitConverter.ToUInt16(parameters, 8) / 10d:N1}" + Strings.Protocol_dB,
                BitConverter.ToUInt16(parameters, 6).ToYesNo(),
                null);
        }

        private static string ToYesNo(this ushort value)
        {
            // Any nonzero value, not just 1, counts as yes.
            return value != 0 ? Strings.Yes : Strings.No;
        }

        private static string ConvertToTeoaeStimuliType(this ushort value)
        {
            // Value 9 and anything above 10 fall through to "N/A".
            return value switch {
                0 => "LPF cLick",
                1 => "Norm click",
                2 => "2CEOAE",
                3 => "SSOAE",
                4 => "Lin LPF click",
                5 => "Lin norm click",
                6 => "User-defined",
                7 => "Sinus tone",
                8 => "Lasse click",
                10 => "Click",
                _ => "N/A",
            };
        }

        private static string ConvertToAbrStimuliType(this ushort value)
        {
            // Any value above 3 yields "N/A". Because the ABR caller passes a byte, the input is
            // limited to 0 through 255.
            return value switch {
                0 => "CE-Chirp®",
                1 => "Hilo chirp",
                2 => "Click",
                3 => "4 and octave chirps",
                _ => "N/A",
            };
        }

        /// <summary>
        /// The checks are ordered, so a command list holding several of these IDs is treated as
        /// TEOAE first, then DPOAE.
        /// </summary>
        private static TestMethod DetermineTestMethod(this IList<Protocol.DspCommand> dspCommands)
        {
            if (dspCommands.Any(command => command.Id == 0x6C0))
            {
                return TestMethod.TEOAE;
            }
            if (dspCommands.Any(command => command.Id == 0x601))
            {
                return TestMethod.DPOAE;
            }
            if (dspCommands.Any(command => command.Id == 0x681))
            {
                return TestMethod.ABR;
            }
            // This throws when none of the three key IDs is present, which includes an empty
            // command list. Load therefore never returns a protocol without a test method.
            throw new Exception("Could not determine test method from dsp commands");
        }
    }
}

using System.Collections.Generic;
using System.Runtime.InteropServices;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A test protocol loaded from a protocol file: RawBytes is the signed content, Hash its
    /// signature, DspCommands the commands read from it.
    /// </summary>
    public class Protocol : BindableBase
    {
        private bool isActive;

        public string Name { get; set; }

        /// <summary>
        /// The version of the protocol file's layout, as read by the import.
        /// </summary>
        public ushort Version { get; set; }

        public byte[] RawBytes { get; set; }

        public byte[] Hash { get; set; }

        public List<DspCommand> DspCommands { get; set; } = new List<DspCommand>();

        public TestMethod TestMethod { get; set; }

        public bool IsActive
        {
            get => isActive;
            set => SetProperty(ref isActive, value);
        }

        public bool IsSigned => RawBytes != null && RawBytes.IsHashed(Hash);

        /// <summary>
        /// One command for the device's signal processor, as stored in the protocol file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DspCommand
        {
            public ushort Id;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] Parameters;
        }
    }
}

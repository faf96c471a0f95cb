// Stand-in for IA.Common.CommonTools.MarshalTools (the host platform's marshalling helpers).
using System;
using System.Runtime.InteropServices;

namespace IA.Common.CommonTools.MarshalTools
{
    public static class MarshalHelper
    {
        /// <summary>
        /// Reads a structure laid out as marshalled from the bytes at position, and moves position
        /// past it. Throws when fewer bytes remain than the structure takes.
        /// </summary>
        public static T ReadStructure<T>(byte[] bytes, ref int position) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            if (position < 0 || position + size > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(position), $"{typeof(T).Name} needs {size} bytes at {position}, but {bytes.Length} are given.");
            }

            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                var structure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + position, typeof(T));
                position += size;
                return structure;
            }
            finally
            {
                handle.Free();
            }
        }
    }
}

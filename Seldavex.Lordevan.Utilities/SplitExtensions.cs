/*
 * Formats bytes as hex-dump lines. Each chunk of up to chunkSize bytes becomes its space-separated
 * hex pairs, followed by the same bytes as ASCII text with line and page control characters turned
 * into spaces.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Seldavex.Lordevan.Utilities {
    internal static class SplitExtensions {
        public static IEnumerable<string> SplitIntoStrings(this byte[] bytes, int chunkSize) {
            int offset = 0;
            var lines = new List<string>();
            while (offset < bytes.Length) {
                var sb = new StringBuilder();
                int count = Math.Min(chunkSize, bytes.Length - offset);
                var destinationArray = new byte[count];
                Array.Copy(bytes, offset, destinationArray, 0, count);
                offset += count;
                sb.Append(BitConverter.ToString(destinationArray).Replace('-', ' ').Trim());
                // Pads a short final chunk with three spaces per missing byte so the text column
                // lines up; with chunkSize 4 and 6 bytes, the second line gets 6 spaces.
                for (int index = chunkSize - count; index > 0; --index)
                    sb.Append("   ");
                sb.Append("  ");
                sb.Append(Encoding.ASCII.GetString(destinationArray).Replace("\n", " ").Replace("\t", " ").Replace("\v", " ").Replace("\f", " ").Replace("\r", " "));
                lines.Add(sb.ToString());
            }
            return lines;
        }
    }
}

/*
 * A one-way WPF converter that renders a byte array as text rows, each prefixed with its
 * hexadecimal byte offset; the row width is passed as the converter parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace Seldavex.Lordevan.Utilities
{
    [ValueConversion(typeof(byte[]), typeof(string))]
    public class ByteArrayToIndexedHexStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (!(value is byte[]))
            {
                throw new ArgumentException("'value' must be a byte array.");
            }

            int numBytesPerRow;
            // The parameter must be a string, as XAML supplies it, e.g. ConverterParameter=16; a
            // boxed int is rejected.
            if (parameter == null || !(parameter is string) || !int.TryParse((string)parameter, out numBytesPerRow))
            {
                throw new ArgumentException("'parameter' must be a string parsable to an integer (numBytesPerRow).");
            }

            // The row text comes from the SplitIntoStrings extension, with numBytesPerRow bytes
            // per row.
            var rows = ((byte[])value).SplitIntoStrings(numBytesPerRow).ToList();
            int index = 0;
            var sb = new StringBuilder();
            for (int i = 0; i < rows.Count; i++)
            {
                // Offsets advance by the row width and print with at least four hex digits, each
                // followed by a tab: with 16 bytes per row, rows start "0000:", "0010:", "0020:".
                sb.AppendLine(index.ToString("X4") + ":\t" + rows[i]);
                index += numBytesPerRow;
            }

            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only display binding is supported.
            throw new NotSupportedException();
        }
    }
}

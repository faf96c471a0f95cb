/*
 * Gives each file format its translated label for the generic enum converter.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    public class FileFormatToStringConverter : EnumToStringConverter<FileFormat>
    {
        /// <summary>
        /// Unlike the sibling converters, a format with no translation falls back to ToString,
        /// which yields its member name, or its number when no member matches, rather than the
        /// unspecified text.
        /// </summary>
        protected override string ToText(FileFormat value) => value switch
        {
            FileFormat.Xml => Strings.FileFormatToStringConverter_Convert_Xml,
            FileFormat.HiTrack => Strings.FileFormatToStringConverter_Convert_HiTrack,
            FileFormat.Csv => Strings.FileFormatToStringConverter_Convert_Csv,
            FileFormat.HSIM => Strings.FileFormatToStringConverter_Convert_HSIM,
            FileFormat.GraphicsFiles => Strings.FileFormatToStringConverter_Convert_GraphicsFiles,
            FileFormat.Configuration => Strings.FileFormatToStringConverter_Convert_Configuration,
            _ => value.ToString()
        };
    }
}

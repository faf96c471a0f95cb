/*
 * Gives each gender its translated label; values other than Male and Female, whether named members
 * or stray numbers, show the unspecified text.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    public class GenderToStringConverter : EnumToStringConverter<Gender>
    {
        protected override string ToText(Gender value) => value switch
        {
            Gender.Male => Strings.GenderToStringConverter_Convert_Male,
            Gender.Female => Strings.GenderToStringConverter_Convert_Female,
            _ => Strings.Unspecified
        };
    }
}

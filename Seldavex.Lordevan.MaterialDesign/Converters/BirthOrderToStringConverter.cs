/*
 * Supplies the translated label for each birth order; parsing and non-enum input are handled by
 * the base converter.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    public class BirthOrderToStringConverter : EnumToStringConverter<BirthOrder>
    {
        /// <summary>
        /// Any value beyond Single, First, Second and Third, named or not, falls to the shared
        /// unspecified text.
        /// </summary>
        protected override string ToText(BirthOrder value) => value switch
        {
            BirthOrder.Single => Strings.BirthOrderToStringConverter_Convert_Single,
            BirthOrder.First => Strings.BirthOrderToStringConverter_Convert_First,
            BirthOrder.Second => Strings.BirthOrderToStringConverter_Convert_Second,
            BirthOrder.Third => Strings.BirthOrderToStringConverter_Convert_Third,
            _ => Strings.Unspecified
        };
    }
}

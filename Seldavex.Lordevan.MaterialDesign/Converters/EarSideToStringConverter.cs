/*
 * Gives each ear side its translated label; any value other than Left or Right, named or not,
 * shows the shared unspecified text.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    public class EarSideToStringConverter : EnumToStringConverter<EarSide>
    {
        protected override string ToText(EarSide value) => value switch
        {
            EarSide.Left => Strings.EarSideToStringConverter_Convert_Left,
            EarSide.Right => Strings.EarSideToStringConverter_Convert_Right,
            _ => Strings.Unspecified
        };
    }
}

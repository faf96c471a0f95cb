/*
 * Gives each screening stage its translated label.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    public class ScreeningStageToStringConverter : EnumToStringConverter<ScreeningStage>
    {
        /// <summary>
        /// Only Inpatient and Outpatient have their own text; every other value, named or not,
        /// shows the shared unspecified label.
        /// </summary>
        protected override string ToText(ScreeningStage value) => value switch
        {
            ScreeningStage.Inpatient => Strings.ScreeningStageToStringConverter_Convert_Inpatient,
            ScreeningStage.Outpatient => Strings.ScreeningStageToStringConverter_Convert_Outpatient,
            _ => Strings.Unspecified
        };
    }
}

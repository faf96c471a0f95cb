/*
 * Supplies the translated text for each reason-not-screened value used by the generic enum
 * converter.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.MaterialDesign.Converters
{
    public class ReasonNotScreenedToStringConverter : EnumToStringConverter<ReasonNotScreened>
    {
        /// <summary>
        /// Other has its own translation and is distinct from the fallback; only values outside the
        /// four named cases read as unspecified.
        /// </summary>
        protected override string ToText(ReasonNotScreened value) => value switch
        {
            ReasonNotScreened.Refused => Strings.ReasonNotScreenedToStringConverter_Convert_Refused,
            ReasonNotScreened.Deceased => Strings.ReasonNotScreenedToStringConverter_Convert_Deceased,
            ReasonNotScreened.Transferred => Strings.ReasonNotScreenedToStringConverter_Convert_Transferred,
            ReasonNotScreened.Other => Strings.ReasonNotScreenedToStringConverter_Convert_Other,
            _ => Strings.Unspecified
        };
    }
}

/*
 * Holds fixed HiTrack code-to-text tables and two extension methods that translate between codes
 * and texts. Every table except the relationships is a dictionary keyed by code. ToCode searches
 * the table by text and ToText searches it by code, each by a linear scan that ignores case. Both
 * fall back to their input when nothing matches, so an unknown value passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldavex.Lordevan.Services.Export.HiTrack
{
    // The code tables of the HiTrack file format: the code a HiTrack file holds and the text the
    // program shows. They are the default entries of the configuration lists and translate
    // between the two when a HiTrack file is written or read. Texts fit the 36 characters of a
    // list entry.

    public static class HiTrackEducationLevel
    {
        /// <summary>
        /// These codes are digits kept as strings. The obsolete levels sit in a separate table, so
        /// a lookup in this one never yields L, H or C.
        /// </summary>
        public static IDictionary<string, string> EducationLevels { get; } = new Dictionary<string, string>
        {
            { "1", "8th grade or less" },
            { "2", "9th - 12th grade, no diploma" },
            { "3", "High school graduate or GED" },
            { "4", "Some college, no degree" },
            { "5", "Associate degree" },
            { "6", "Bachelor's degree" },
            { "7", "Master's degree" },
            { "8", "Doctorate or professional degree" },
            { "9", "Unknown" }
        };

        /// <summary>
        /// Levels of earlier versions, replaced by the finer ones above.
        /// </summary>
        public static IDictionary<string, string> ObsoleteEducationLevels { get; } = new Dictionary<string, string>
        {
            { "L", "Less than high school" },
            { "H", "High school" },
            { "C", "College" }
        };
    }

    public static class HiTrackInsurance
    {
        /// <summary>
        /// ToText matches codes regardless of case, so a file holding m still reads as Medicaid.
        /// </summary>
        public static IDictionary<string, string> Insurances { get; } = new Dictionary<string, string>
        {
            { "M", "Medicaid" },
            { "P", "Private insurance" },
            { "T", "Military (TRICARE)" },
            { "I", "Indian Health Service" },
            { "G", "Other government" },
            { "S", "Self pay" },
            { "N", "None" },
            { "U", "Unknown" }
        };
    }

    public static class HiTrackLanguage
    {
        /// <summary>
        /// Texts are also compared regardless of case, so ToCode("spanish") gives ES.
        /// </summary>
        public static IDictionary<string, string> Languages { get; } = new Dictionary<string, string>
        {
            { "EN", "English" },
            { "ES", "Spanish" },
            { "ZH", "Chinese" },
            { "VI", "Vietnamese" },
            { "KO", "Korean" },
            { "TL", "Tagalog" },
            { "AR", "Arabic" },
            { "RU", "Russian" },
            { "FR", "French" },
            { "OT", "Other" },
            { "UN", "Unknown" }
        };
    }

    public static class HiTrackNurseryType
    {
        public static IDictionary<string, string> NurseryTypes { get; } = new Dictionary<string, string>
        {
            { "W", "Well baby nursery" },
            { "N", "NICU" },
            { "S", "Special care nursery" },
            { "H", "Home birth" },
            { "O", "Other" }
        };
    }

    public static class HiTrackRace
    {
        /// <summary>
        /// W is also a nursery code. Each table is searched on its own, so a code only needs to be
        /// unique within its table.
        /// </summary>
        public static IDictionary<string, string> Races { get; } = new Dictionary<string, string>
        {
            { "W", "White" },
            { "B", "Black or African American" },
            { "A", "Asian" },
            { "I", "American Indian or Alaska Native" },
            { "P", "Native Hawaiian or Pacific Islander" },
            { "M", "More than one race" },
            { "O", "Other" },
            { "U", "Unknown" }
        };
    }

    public static class HiTrackEthnicity
    {
        public static IDictionary<string, string> Ethnicities { get; } = new Dictionary<string, string>
        {
            { "H", "Hispanic or Latino" },
            { "N", "Not Hispanic or Latino" },
            { "U", "Unknown" }
        };
    }

    public static class HiTrackRiskFactor
    {
        /// <summary>
        /// These codes stay two-digit strings, so 01 and 1 are different codes: ToText("1") finds
        /// nothing and returns "1".
        /// </summary>
        public static IDictionary<string, string> RiskFactors { get; } = new Dictionary<string, string>
        {
            { "01", "Family history of hearing loss" },
            { "02", "NICU stay of more than 5 days" },
            { "03", "Assisted ventilation" },
            { "04", "Ototoxic medications" },
            { "05", "Hyperbilirubinemia with transfusion" },
            { "06", "In utero infection" },
            { "07", "Craniofacial anomalies" },
            { "08", "Syndrome with hearing loss" },
            { "09", "Neurodegenerative disorder" },
            { "10", "Postnatal infection" },
            { "11", "Head trauma" },
            { "12", "Chemotherapy" },
            { "13", "ECMO" }
        };
    }

    public static class HiTrackVisualOralLanguage
    {
        public static IDictionary<string, string> VisualOralLanguages { get; } = new Dictionary<string, string>
        {
            { "O", "Spoken language" },
            { "V", "Sign language" },
            { "B", "Spoken and sign language" },
            { "U", "Unknown" }
        };
    }

    /// <summary>
    /// This is a sequence of pairs because G appears twice, and a dictionary initializer would
    /// throw on the duplicate key. For the same reason it cannot be passed to ToCode or ToText,
    /// which take key/value pairs.
    /// </summary>
    public static class HiTrackRelationship
    {
        /// <summary>
        /// Pairs of code and text; one code may stand for several relationships.
        /// </summary>
        public static IEnumerable<Tuple<string, string>> Relationships { get; } = new[]
        {
            Tuple.Create("M", "Mother"),
            Tuple.Create("F", "Father"),
            Tuple.Create("G", "Grandmother"),
            Tuple.Create("G", "Grandfather"),
            Tuple.Create("R", "Other relative"),
            Tuple.Create("L", "Legal guardian"),
            Tuple.Create("O", "Other")
        };
    }

    /// <summary>
    /// These are extension methods on any key/value sequence, so each dictionary above can call
    /// them directly, e.g. HiTrackInsurance.Insurances.ToText("P").
    /// </summary>
    public static class HiTrackCodes
    {
        /// <summary>
        /// The code of a text: the code a list entry was given, else the table's, else the text.
        /// </summary>
        public static string ToCode(this IEnumerable<KeyValuePair<string, string>> table, string text, IEnumerable<Utilities.CodeTextBase> entries = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // A list entry wins only on an exact, case-sensitive text match, and only if it
            // carries a non-empty code. An entry with an empty code falls through to the table.
            var code = entries?.FirstOrDefault(e => e.Text == text && !string.IsNullOrEmpty(e.Code))?.Code;
            // With no matching text, FirstOrDefault yields a default pair whose Key is null, and
            // ?? then returns the text itself. For example, "Medicaid" gives M, while "Vision
            // plan" gives "Vision plan".
            return code ?? table.FirstOrDefault(p => string.Equals(p.Value, text, StringComparison.OrdinalIgnoreCase)).Key ?? text;
        }

        /// <summary>
        /// The text of a code; a code the table does not hold is taken as the text itself.
        /// </summary>
        public static string ToText(this IEnumerable<KeyValuePair<string, string>> table, string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                // For empty input this returns null, whereas ToCode returns an empty string.
                return null;
            }

            return table.FirstOrDefault(p => string.Equals(p.Key, code, StringComparison.OrdinalIgnoreCase)).Value ?? code;
        }
    }
}

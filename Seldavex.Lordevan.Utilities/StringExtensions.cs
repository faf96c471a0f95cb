using System;
using System.Text.RegularExpressions;

namespace Seldavex.Lordevan.Utilities {
    public static class StringExtensions {
        
        /// <summary>
        ///     Limits the given string to the specified <paramref name="maxLength"/>.
        ///     If <paramref name="text"/> is longer then <paramref name="maxLength"/> the remainder will be removed
        /// </summary>
        /// <param name="text">The text that should be limited</param>
        /// <param name="maxLength">The maximum allowed number of characters</param>
        /// <returns>A limited string with a maximum length as specified by <paramref name="maxLength"/></returns>
        public static string Limit(this string text, int maxLength) {
            // Null stays null here, unlike the other helpers. A negative maxLength makes Remove
            // throw.
            if(string.IsNullOrEmpty(text)) return text;
            if(text.Length <= maxLength) return text;
            return text.Remove(maxLength);
        }
        
        /// <summary>
        ///     Removes any line breaks from the given string
        /// </summary>
        /// <param name="text">The string possibly containing new lines</param>
        /// <returns>A string for which all line breaks are removed</returns>
        public static string RemoveLineBreaks(this string text) {
            if(string.IsNullOrEmpty(text)) return string.Empty;
            
            // Each \r\n, lone \r or lone \n becomes one space: "a\r\nb" gives "a b".
            return Regex.Replace(text, @"\r\n?|\n", " ");
        }

        /// <summary>
        ///     Removes any double quotes from the given string
        /// </summary>
        /// <param name="text">The string possibly containing double quotes</param>
        /// <returns>A string for which all double quotes are removed</returns>
        public static string RemoveQuotes(this string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            // Double quotes become single quotes rather than being dropped: "x" gives 'x'.
            return text.Replace('\"', '\'');
        }

        /// <summary>
        /// Extracts the number of hours and minutes from a string formatted hh:mm.
        /// </summary>
        /// <param name="timeString">String structured as hh:mm (hh can be left out).</param>
        /// <returns>Tuple containing a bool with the successfulness of the operation.
        /// If the operation was successful, the tuples will also contain the number of 
        /// hours and minutes.</returns>
        public static Tuple<bool, int, int> ExtractTime(this string timeString) {
            if(string.IsNullOrEmpty(timeString) || !timeString.Contains(":"))
                return new Tuple<bool, int, int>(false, 0, 0);
            try {
                var components = timeString.Split(':');
                // Only the first two parts are read, so "1:2:3" gives (true, 1, 2). Values are not
                // range-checked: "25:99" succeeds. ":30" fails because the empty hour part does
                // not parse.
                return new Tuple<bool, int, int>(true, int.Parse(components[0]), int.Parse(components[1]));
            }
            catch {
                return new Tuple<bool, int, int>(false, 0, 0);
            }
        }

        public static string TrimIfNotNull(this string str) {
            // Null and empty both return string.Empty. Whitespace-only input also ends up empty
            // after trimming.
            if (!string.IsNullOrEmpty(str)) {
                return str.Trim();
            }
            return string.Empty;
        }

        public static string TrimStartIfNotNull(this string str) {
            if (!string.IsNullOrEmpty(str)) {
                return str.TrimStart();
            }
            return string.Empty;
        }
    }
}

using System;
using System.Globalization;

namespace Seldavex.Lordevan.Atlas.Extensions
{
    /// <summary>
    /// The text forms in which the store keeps times of day and dates.
    /// </summary>
    public static class DateTimeExtensions
    {
        private const string TimeFormat = "HH:mm";

        /// <summary>
        /// The time of day as hours and minutes, for example "07:45"; null stays null.
        /// </summary>
        public static string ToTime(this DateTime? dateTime)
        {
            return dateTime?.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Today at the time written by ToTime; null when the text is empty or no such time.
        /// </summary>
        public static DateTime? FromTimeToDateTime(this string time)
        {
            return DateTime.TryParseExact(time, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime)
                ? dateTime
                : (DateTime?)null;
        }

        /// <summary>
        /// ISO 8601 date and time, for example "2024-03-01T07:45:00".
        /// </summary>
        public static string ToISO8601String(this DateTime dateTime)
        {
            return dateTime.ToString("s", CultureInfo.InvariantCulture);
        }
    }
}

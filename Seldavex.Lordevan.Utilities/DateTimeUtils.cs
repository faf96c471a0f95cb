/*
 * Date helpers for range filters: they normalise an inverted start/end pair and widen a date to
 * the first or last second of its day.
 */
using System;

namespace Seldavex.Lordevan.Utilities
{
    public static class DateTimeUtils
    {
        public static Tuple<DateTime?, DateTime?> EnsureDateRange(DateTime? startDate, DateTime? endDate)
        {
            // A range left open on either side is returned as given.
            if (!startDate.HasValue || !endDate.HasValue)
            {
                return new Tuple<DateTime?, DateTime?>(startDate, endDate);
            }

            if (startDate.Value > endDate.Value)
            {
                // An inverted range collapses onto the end date: start day 5 and end day 3 give
                // day 3 to day 3.
                return new Tuple<DateTime?, DateTime?>(endDate, endDate);
            }

            if (endDate.Value < startDate.Value)
            {
                return new Tuple<DateTime?, DateTime?>(startDate, startDate);
            }

            return new Tuple<DateTime?, DateTime?>(startDate, endDate);
        }

        public static DateTime ToDayStart(this DateTime dateTime)
        {
            // Drops the time; the result's Kind is Unspecified whatever the input's Kind.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
        }

        public static DateTime ToDayEnd(this DateTime dateTime)
        {
            // Ends at 23:59:59 with zero milliseconds, so a time such as 23:59:59.5 on the same
            // day compares later than this value.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
        }
    }
}

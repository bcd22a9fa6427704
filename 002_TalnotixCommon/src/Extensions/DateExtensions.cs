/**
 *      @(#) DateExtensions.cs
 *
 *      Extension methods for DateTime
 */

using System;
using System.Globalization;

namespace Talnotix.Common.Extensions
{
    public static class DateExtensions
    {
        #region "Constants"

        public static readonly DateTime Epoch;

        /// <summary>
        /// The RFC8601 short date time format.
        /// </summary>
        public const String Rfc8601DateShortFormat = @"yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// The RFC8601 long date time format.
        /// </summary>
        public const String Rfc8601DateLongFormat = @"yyyy-MM-ddTHH:mm:ss.fffZ";
        #endregion

        #region "Variables"
        private static readonly Int64 _AttrRule;
        #endregion

        #region "Constructor"

        /// <summary>
        /// Static constructor
        /// </summary>
        static DateExtensions()
        {  
            Epoch     = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Tick count of FileTime 0 (1601-01-01 UTC) in local time, the earliest value a
            // Windows file time can hold.
            _AttrRule = DateTime.FromFileTime(0).Ticks;
        }
        #endregion

        public static DateTime ToTimestampDate(this Int64 timestampMs)
        {
            return Epoch.AddMilliseconds(timestampMs);
        }

        public static Int64 ToTimestampInMilliseconds(this DateTime date)
        {
            if(date.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("Only UTC DateTime supported", "date");
            }
            
            // Rounds to whole milliseconds; only UTC input is accepted, so the result does not
            // depend on local offset.
            return (Int64)Math.Round((date - Epoch).TotalMilliseconds);
        }

        public static DateTime GetLastDayOfMonth(this DateTime dateTime)
        {
            // Starts from the first of the current month; adding a month and subtracting a day
            // gives the last day, for example Feb 10 2024 gives Feb 29 2024. The time of day is
            // dropped.
            var firstOfNextMonth = new DateTime(dateTime.Year,
                                                dateTime.Month,
                                                1);

            firstOfNextMonth = firstOfNextMonth.AddMonths(1);

            return firstOfNextMonth.AddDays(-1);
        }

        public static DateTime ToDateFromRfc8601(this String dateString)
        {
            return DateTimeOffset.ParseExact(dateString,
                                             dateString.Length == 20 ? Rfc8601DateShortFormat : Rfc8601DateLongFormat,
                                             CultureInfo.InvariantCulture,
                                             DateTimeStyles.AssumeUniversal).UtcDateTime;
        }

        /// <summary>
        /// returns the date value as a RFC8601 formatted date string
        /// uses the format yyyy-MM-ddTHH:mm:ssZ
        /// this is not the same as toString("o") (adds .0000 before the Z)
        /// and produces different results for none UTC dates
        /// </summary>
        public static String ToRfc8601(this DateTime date, Boolean includeMilliseconds = false)
        {
            // Values of unspecified kind are treated as local time by ToUniversalTime.
            var dateTime = date.ToUniversalTime();
            // Formatting uses the invariant culture, as parsing does.
            return dateTime.ToString(includeMilliseconds ? Rfc8601DateLongFormat : Rfc8601DateShortFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime ToWindowsDateTime(this DateTime value)
        {
            if(value.Kind == DateTimeKind.Utc)
            {
                value = value.ToLocalTime();
            }

            // Dates earlier than the file-time minimum are clamped to it, so conversion to file
            // time cannot fail.
            return value.Ticks < _AttrRule ? DateTime.FromFileTime(0) : value;
        }
    }
}

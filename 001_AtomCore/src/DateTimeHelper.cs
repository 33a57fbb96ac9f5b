/*
 * Static helpers for shifting dates between UTC and local time with a configurable offset, listing
 * system time zones grouped by UTC offset, and computing calendar ranges relative to today. The
 * four UtcToLocal/LocalToUtc overloads and GetLocalTimeOffset all fall back to the shared
 * LocalTimeOffset when no offset is passed, and to zero after that. The DateTime overloads shift
 * by the offset as a TimeSpan, while the long overloads shift by its whole milliseconds. Date
 * ranges start at local midnight, and each range's end is the start of the following period.
 */
using System;
using System.Collections.Generic;

namespace Atom.Core
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Process-wide offset shared by every conversion method below; null means no offset has
        /// been set, so conversions shift by zero.
        /// </summary>
        static TimeSpan? localTimeOffset;
        public static TimeSpan? LocalTimeOffset { get => localTimeOffset; set => localTimeOffset = value; }



        /// <summary>
        /// Both bounds are inclusive, so a date equal to startDate or endDate counts as inside.
        /// </summary>
        public static bool IsBetween(this DateTime date, DateTime startDate, DateTime endDate)
        {
            return date >= startDate && date <= endDate;
        }

        /// <summary>
        /// Uses the first zone met for each BaseUtcOffset as the key's entry and merges later zones
        /// with the same offset into it. With descriptions, merging stops once an entry passes 50
        /// characters; that entry then gets "..." exactly once, because the EndsWith check blocks
        /// repeats.
        /// </summary>
        public static Dictionary<TimeSpan, string> GetTimeZones(bool withDescription = true)
        {
            Dictionary<TimeSpan, string> offsets = new Dictionary<TimeSpan, string>();
            foreach (TimeZoneInfo tzInfo in TimeZoneInfo.GetSystemTimeZones())
            {
                string description = tzInfo.DisplayName;
                // Cyrillic short i is replaced by plain i in both cases before the name is stored
                // or merged.
                description = description.Replace("й", "и").Replace("Й", "И");


                if (offsets.ContainsKey(tzInfo.BaseUtcOffset))
                {
                    if (withDescription)
                    {
                        if (offsets[tzInfo.BaseUtcOffset].Length > 50)
                        {
                            if (!offsets[tzInfo.BaseUtcOffset].EndsWith("..."))
                            {
                                offsets[tzInfo.BaseUtcOffset] += "...";
                            }
                        }
                        else
                        {
                            // Drops everything up to and including the first '(' so only the text
                            // after it is merged.
                            description = description.Remove(0, description.IndexOf('(') + 1).Trim();
                            // Cuts the trailing ")" added when the entry was created, appends ", "
                            // and the new text, then closes it again. This keeps one closing
                            // parenthesis at the end of a growing entry.
                            offsets[tzInfo.BaseUtcOffset] = offsets[tzInfo.BaseUtcOffset].Substring(0, offsets[tzInfo.BaseUtcOffset].Length - 1) + ", " + description + ")";
                        }
                    }
                }
                else
                {
                    if (withDescription)
                    {
                        offsets.Add(tzInfo.BaseUtcOffset, description + ")");
                    }
                    else
                    {
                        // Without descriptions, only the text before the first '(' is kept for the
                        // offset.
                        offsets.Add(tzInfo.BaseUtcOffset, description.Substring(0, description.IndexOf('(')));
                    }
                }
            }
            return offsets;
        }

        public static DateTime UtcToLocal(this DateTime date, TimeSpan? offset = null)
        {
            // EpochDateTimeStart is returned unshifted so that value is not moved by any offset.
            if (date == AtomConverter.EpochDateTimeStart)
            {
                return date;
            }
            // The offset comes from the argument first, then from LocalTimeOffset, then zero; for
            // +03:00, 10:00 becomes 13:00.
            return date + (offset ?? LocalTimeOffset ?? new TimeSpan());
        }

        public static DateTime LocalToUtc(this DateTime date, TimeSpan? offset = null)
        {
            if (date == AtomConverter.EpochDateTimeStart)
            {
                return date;
            }
            return date - (offset ?? LocalTimeOffset ?? new TimeSpan());
        }

        public static string GetLocalTimeOffset(TimeSpan? localTimeOffset = null)
        {
            if (localTimeOffset == null)
            {
                localTimeOffset = LocalTimeOffset;
            }

            // "UTC" is only produced when an offset exists, so an unset offset yields an empty
            // string and a zero offset yields plain "UTC".
            string prefix = localTimeOffset == null ? string.Empty : "UTC";
            if (localTimeOffset == null || localTimeOffset.Value == TimeSpan.Zero)
            {
                return prefix;
            }
            // The hh\:mm format prints hours and minutes without a sign, so the sign is added
            // separately; an offset of -05:30 gives "UTC-05:30".
            return prefix + $"{((localTimeOffset.Value < TimeSpan.Zero) ? "-" : "+")}{localTimeOffset:hh\\:mm}";
        }

        public static long UtcToLocal(this long date, TimeSpan? offset = null)
        {
            // Zero and negative millisecond values are returned unchanged rather than shifted.
            if (date <= 0)
            {
                return date;
            }
            // The offset is applied in whole milliseconds; +03:00 adds 10,800,000.
            return date + (long)(offset ?? LocalTimeOffset ?? new TimeSpan()).TotalMilliseconds;
        }
        public static long LocalToUtc(this long date, TimeSpan? offset = null)
        {
            if (date <= 0)
            {
                return date;
            }
            return date - (long)(offset ?? LocalTimeOffset ?? new TimeSpan()).TotalMilliseconds;
        }

        public static (DateTime periodStart, DateTime periodEnd) GetDatePeriodsRangeFromToday(AtomDatePeriods datePeriod)
        {
            // These extremes are returned if datePeriod matches no case below.
            DateTime periodStart = DateTime.MinValue;
            DateTime periodEnd = DateTime.MaxValue;

            // Maps DayOfWeek (Sunday = 0) to the number of days since Monday, so weeks start on
            // Monday and Sunday maps to 6.
            SortedList<int, int> dayOfWeekConversions = new SortedList<int, int>();
            dayOfWeekConversions.Add(0, 6);
            dayOfWeekConversions.Add(1, 0);
            dayOfWeekConversions.Add(2, 1);
            dayOfWeekConversions.Add(3, 2);
            dayOfWeekConversions.Add(4, 3);
            dayOfWeekConversions.Add(5, 4);
            dayOfWeekConversions.Add(6, 5);


            switch (datePeriod)
            {
                case AtomDatePeriods.Yesterday:
                    periodStart = DateTime.Today.AddDays(-1);
                    periodEnd = DateTime.Today;
                    break;
                case AtomDatePeriods.Today:
                    periodStart = DateTime.Today;
                    periodEnd = DateTime.Today.AddDays(1);
                    break;
                case AtomDatePeriods.Tomorow:
                    periodStart = DateTime.Today.AddDays(1);
                    periodEnd = DateTime.Today.AddDays(2);
                    break;
                case AtomDatePeriods.LastWeek:
                    // Backs up one week, then to that week's Monday; on a Wednesday the map gives
                    // 2, so the start is the Monday of the previous week.
                    periodStart = DateTime.Today.AddDays(-7).AddDays(-dayOfWeekConversions[(int)DateTime.Today.DayOfWeek]);
                    periodEnd = periodStart.AddDays(7);
                    break;
                case AtomDatePeriods.ThisWeek:
                    periodStart = DateTime.Today.AddDays(-dayOfWeekConversions[(int)DateTime.Today.DayOfWeek]);
                    periodEnd = periodStart.AddDays(7);
                    break;
                case AtomDatePeriods.NextWeek:
                    periodStart = DateTime.Today.AddDays(7).AddDays(-dayOfWeekConversions[(int)DateTime.Today.DayOfWeek]);
                    periodEnd = periodStart.AddDays(7);
                    break;
                case AtomDatePeriods.LastMonth:
                    // Only the year and month of the shifted date are used, so a day that does not
                    // exist in the target month (for example 31 March going back to February) does
                    // not change the result.
                    DateTime lastMonth = DateTime.Today.AddMonths(-1);
                    periodStart = new DateTime(lastMonth.Year, lastMonth.Month, 1, 0, 0, 0, DateTimeKind.Local);
                    periodEnd = periodStart.AddMonths(1);
                    break;
                case AtomDatePeriods.ThisMonth:
                    DateTime thisMonth = DateTime.Today;
                    periodStart = new DateTime(thisMonth.Year, thisMonth.Month, 1, 0, 0, 0, DateTimeKind.Local);
                    periodEnd = periodStart.AddMonths(1);
                    break;
                case AtomDatePeriods.NextMonth:
                    DateTime nextMonth = DateTime.Today.AddMonths(1);
                    periodStart = new DateTime(nextMonth.Year, nextMonth.Month, 1, 0, 0, 0, DateTimeKind.Local);
                    periodEnd = periodStart.AddMonths(1);
                    break;
                case AtomDatePeriods.LastYear:
                    DateTime lastYear = DateTime.Today.AddYears(-1);
                    periodStart = new DateTime(lastYear.Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
                    periodEnd = periodStart.AddYears(1);
                    break;
                case AtomDatePeriods.ThisYear:
                    DateTime thisYear = DateTime.Today;
                    periodStart = new DateTime(thisYear.Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
                    periodEnd = periodStart.AddYears(1);
                    break;
                case AtomDatePeriods.NextYear:
                    // Starts on 1 January of next year and ends on 1 January of the year after.
                    periodStart = new DateTime(DateTime.Today.AddYears(1).Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
                    periodEnd = periodStart.AddYears(1);
                    break;
            }
            return (periodStart, periodEnd);
        }
    }
}

/*
 * Tests DateTimeHelper: shifting dates and millisecond timestamps by a UTC offset, formatting an
 * offset as "UTC±hh:mm", building date ranges for named periods relative to today, and listing the
 * system time zones.
 */
using System;
using Atom.Core;
using Xunit;

namespace Atom.Tests.AtomCore
{
    public class DateTimeHelperTests
    {
        [Fact]
        public void Dates_shift_by_the_offset_except_the_epoch()
        {
            var offset = TimeSpan.FromHours(2);
            var date = new DateTime(2020, 5, 1, 10, 0, 0);

            // UtcToLocal adds the offset and LocalToUtc subtracts it, so 10:00 with +2 h becomes
            // 12:00 one way and 08:00 the other.
            Assert.Equal(new DateTime(2020, 5, 1, 12, 0, 0), date.UtcToLocal(offset));
            Assert.Equal(new DateTime(2020, 5, 1, 8, 0, 0), date.LocalToUtc(offset));
            // The epoch start is returned unchanged rather than shifted.
            Assert.Equal(AtomConverter.EpochDateTimeStart, AtomConverter.EpochDateTimeStart.UtcToLocal(offset));
            // The long overloads work in milliseconds: two hours is 7200000 ms, and 0 is treated
            // like the epoch and stays 0.
            Assert.Equal(1000 + 7200000L, 1000L.UtcToLocal(offset));
            Assert.Equal(0L, 0L.LocalToUtc(offset));
            Assert.Equal("UTC+05:30", DateTimeHelper.GetLocalTimeOffset(new TimeSpan(5, 30, 0)));
            Assert.Equal("UTC-03:00", DateTimeHelper.GetLocalTimeOffset(TimeSpan.FromHours(-3)));
            Assert.Equal("UTC", DateTimeHelper.GetLocalTimeOffset(TimeSpan.Zero));
            // An offset under one hour keeps its minus sign even though its hour part is zero.
            Assert.Equal("UTC-00:30", DateTimeHelper.GetLocalTimeOffset(TimeSpan.FromMinutes(-30)));
        }

        [Fact]
        public void Period_ranges_start_and_end_where_their_names_say()
        {
            var today = DateTime.Today;

            var (dayStart, dayEnd) = DateTimeHelper.GetDatePeriodsRangeFromToday(AtomDatePeriods.Yesterday);
            // Each range ends where the next period begins, so yesterday runs from one day back up
            // to today's midnight.
            Assert.Equal(today.AddDays(-1), dayStart);
            Assert.Equal(today, dayEnd);

            var (weekStart, weekEnd) = DateTimeHelper.GetDatePeriodsRangeFromToday(AtomDatePeriods.ThisWeek);
            Assert.Equal(DayOfWeek.Monday, weekStart.DayOfWeek);
            Assert.True(today.IsBetween(weekStart, weekEnd));
            // A week begins on Monday and spans exactly seven days.
            Assert.Equal(7, (weekEnd - weekStart).Days);

            var (monthStart, monthEnd) = DateTimeHelper.GetDatePeriodsRangeFromToday(AtomDatePeriods.LastMonth);
            Assert.Equal(new DateTime(today.AddMonths(-1).Year, today.AddMonths(-1).Month, 1), monthStart);
            Assert.Equal(monthStart.AddMonths(1), monthEnd);

            var (yearStart, _) = DateTimeHelper.GetDatePeriodsRangeFromToday(AtomDatePeriods.NextYear);
            Assert.Equal(new DateTime(today.Year + 1, 1, 1), yearStart);
        }

        [Fact]
        public void The_time_zone_list_has_one_entry_an_offset()
        {
            var zones = DateTimeHelper.GetTimeZones();
            Assert.NotEmpty(zones);
            // After trailing periods are trimmed, every description must end with a closing
            // parenthesis.
            Assert.All(zones.Values, description => Assert.EndsWith(")", description.TrimEnd('.')));
        }
    }
}

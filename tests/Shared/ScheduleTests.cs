/*
 * Table-driven checks of Schedule: the next run time from a reference moment, the date-range test,
 * and the order of validation messages. D turns invariant-culture strings into nullable dates, so
 * InlineData rows can leave dates unset with null.
 */
using System;
using US.Todo;
using Xunit;

namespace Todo.Tests.Shared
{
    public class ScheduleTests
    {
        static DateTime? D(string value)
        {
            // Null stays null, so rows can leave Date, StartDate or EndDate unset. The invariant
            // culture keeps "2026-05-06" parsing the same under any locale.
            return value == null ? (DateTime?)null : DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // from is Wednesday 2026-05-06 15:00 unless given
        [Theory]
        [InlineData(ScheduleTypes.None, null, 0, 0, null, null, null, null)]
        [InlineData(ScheduleTypes.Once, "2026-05-06", 0, 0, null, null, null, "2026-05-06 09:00")]
        [InlineData(ScheduleTypes.Once, "2026-05-05", 0, 0, null, null, null, null)]
        [InlineData(ScheduleTypes.Once, "2026-05-10", 0, 0, "2026-06-01", "2026-07-01", null, "2026-05-10 09:00")]
        [InlineData(ScheduleTypes.Daily, null, 0, 0, null, null, null, "2026-05-06")]
        [InlineData(ScheduleTypes.Daily, null, 0, 0, "2026-05-20", null, null, "2026-05-20")]
        [InlineData(ScheduleTypes.Daily, null, 0, 0, null, "2026-05-06", null, "2026-05-06")]
        [InlineData(ScheduleTypes.Daily, null, 0, 0, null, "2026-05-05", null, null)]
        [InlineData(ScheduleTypes.Weekly, "2026-05-04", 0, 0, null, null, null, "2026-05-11")]
        [InlineData(ScheduleTypes.Weekly, "2026-05-18", 0, 0, null, null, null, "2026-05-18")]
        [InlineData(ScheduleTypes.Monthly, null, 1, 15, null, null, null, "2026-05-15")]
        [InlineData(ScheduleTypes.Monthly, null, DayOfMonth.LAST_DAY_OF_MONTH, 0, null, null, "2026-02-10", "2026-02-28")]
        [InlineData(ScheduleTypes.Monthly, null, 31, 0, null, null, "2026-04-05", "2026-05-31")]
        [InlineData(ScheduleTypes.Yearly, "2020-02-29", 0, 0, null, null, null, "2028-02-29")]
        [InlineData(ScheduleTypes.Yearly, "2028-06-01", 0, 0, null, null, null, "2028-06-01")]
        public void NextScheduledTime(ScheduleTypes type, string date, byte day, byte day2, string start, string end, string from, string expected)
        {
            // Rows traced from Wednesday 2026-05-06 15:00. Weekly from Monday 2026-05-04 expects
            // 2026-05-11, the next Monday. Monthly day 31 from 2026-04-05 expects 2026-05-31,
            // because April has no 31st. Yearly 2020-02-29 expects 2028-02-29, the next leap year.
            // A Once date in the past expects null. A Once row still fires when it lies outside
            // its start and end window. Daily ending on 2026-05-06 still yields that day, but
            // ending on 2026-05-05 yields null.
            var schedule = new Schedule { Type = type, Date = D(date), Day = day, Day2 = day2, StartDate = D(start), EndDate = D(end) };
            if (type == ScheduleTypes.Once)
            {
                // Only Once rows get a time, and their expectations carry 09:00. The other types
                // expect midnight of the chosen day, even when that day is the reference day
                // itself.
                schedule.Time = new TimeSpan(9, 0, 0);
            }
            // Rows without a from value use Wednesday 2026-05-06 15:00.
            Assert.Equal(D(expected), schedule.GetNextScheduledTime(D(from) ?? new DateTime(2026, 5, 6, 15, 0, 0)));
        }

        /// <summary>
        /// Expects a start-inclusive, end-exclusive range: 2026-05-06 00:00 through 23:59 is
        /// inside, 2026-05-07 is outside, and null is never inside.
        /// </summary>
        [Theory]
        [InlineData("2026-05-06", true)]
        [InlineData("2026-05-06 23:59", true)]
        [InlineData("2026-05-07", false)]
        [InlineData("2026-05-05 23:59", false)]
        [InlineData(null, false)]
        public void IsBetweenIncludesStartOnly(string value, bool between)
        {
            Assert.Equal(between, Schedule.IsBetween(D(value), new DateTime(2026, 5, 6), new DateTime(2026, 5, 7)));
        }

        [Theory]
        [InlineData(ScheduleTypes.None, null, 0, 0, null, "Please select a schedule type.")]
        [InlineData(ScheduleTypes.Once, null, 0, 0, null, "Please select a date.")]
        [InlineData(ScheduleTypes.Weekly, null, 0, 0, null, "Please select a date.")]
        [InlineData(ScheduleTypes.Yearly, null, 0, 0, null, "Please select a date.")]
        [InlineData(ScheduleTypes.Monthly, null, 0, 0, null, "Please select a day.")]
        [InlineData(ScheduleTypes.Monthly, null, 15, 15, null, "The second day of the month must be greater than the first day of the month.")]
        [InlineData(ScheduleTypes.Daily, null, 0, 0, "2026-05-06", "The end date must be greater than the start date.")]
        [InlineData(ScheduleTypes.Once, "2026-05-06", 0, 0, "2026-05-06", null)]
        [InlineData(ScheduleTypes.Monthly, null, 15, 0, "2026-05-07", null)]
        public void ValidateNamesFirstBrokenRule(ScheduleTypes type, string date, byte day, byte day2, string end, string message)
        {
            // StartDate is fixed at 2026-05-06. An end date on that same day breaks the
            // end-after-start rule, while 2026-05-07 passes. Monthly days 15 and 15 fail because
            // the second day must exceed the first, and a second day of 0 is accepted.
            var schedule = new Schedule { Type = type, Date = D(date), Day = day, Day2 = day2, StartDate = new DateTime(2026, 5, 6), EndDate = D(end) };
            // A null message means Validate must return without throwing.
            if (message == null)
            {
                schedule.Validate();
            }
            else
            {
                // Assert.Throws matches the exact type Exception, so a subclass would fail the
                // test.
                Assert.Equal(message, Assert.Throws<Exception>(() => schedule.Validate()).Message);
            }
        }
    }
}

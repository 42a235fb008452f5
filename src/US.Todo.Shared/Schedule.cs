/*
 * Describes when a to-do task recurs: once, daily, weekly, monthly on one or two days, or yearly,
 * optionally at a time of day and within start and end dates. Property setters mark the object
 * dirty and raise a change notification only when the value changes. GetNextScheduledTime walks
 * forward day by day through OccursOn to find the next occurrence. Validate rejects incomplete
 * combinations, and SerializeIn and SerializeOut read and write the fields in one fixed binary
 * order.
 */
using System;
using System.IO;

namespace US.Todo
{
    ///<summary>
    /// Defines when a task occurs
    ///</summary>
    public class Schedule : BaseObject
    {
        ScheduleTypes type;
        DateTime? date;
        TimeSpan? time;
        /// <summary>
        /// Day of month for Monthly, or DayOfMonth.LAST_DAY_OF_MONTH for the month's last day.
        /// </summary>
        byte day;
        byte day2;
        DateTime? startDate;
        DateTime? endDate;

        public Schedule()
        {
        }

        /// <summary>
        /// Copies the seven schedule fields; a null source leaves every field at its default.
        /// </summary>
        public Schedule(Schedule schedule)
        {
            if (schedule != null)
            {
                this.type = schedule.type;
                this.date = schedule.date;
                this.time = schedule.time;
                this.day = schedule.day;
                this.day2 = schedule.day2;
                this.startDate = schedule.startDate;
                this.endDate = schedule.endDate;
            }
        }

        public ScheduleTypes Type
        {
            get { return type; }
            set
            {
                // Each setter acts only on a real change, setting isDirty and raising the change
                // notification; SerializeOut clears isDirty.
                if (type != value)
                {
                    type = value;
                    isDirty = true;
                    OnPropertyChanged("Type");
                }
            }
        }

        ///<summary>
        /// Date of a Once schedule, the first day of a Weekly or Yearly one
        ///</summary>
        public DateTime? Date
        {
            get { return date; }
            set
            {
                if (date != value)
                {
                    date = value;
                    isDirty = true;
                    OnPropertyChanged("Date");
                }
            }
        }

        ///<summary>
        /// Time of day, null for none
        ///</summary>
        public TimeSpan? Time
        {
            get { return time; }
            set
            {
                if (time != value)
                {
                    time = value;
                    isDirty = true;
                    OnPropertyChanged("Time");
                }
            }
        }

        ///<summary>
        /// Day of a Monthly schedule (see DayOfMonth)
        ///</summary>
        public byte Day
        {
            get { return day; }
            set
            {
                if (day != value)
                {
                    day = value;
                    isDirty = true;
                    OnPropertyChanged("Day");
                }
            }
        }

        ///<summary>
        /// Second day of a Monthly schedule, 0 for none
        ///</summary>
        public byte Day2
        {
            get { return day2; }
            set
            {
                if (day2 != value)
                {
                    day2 = value;
                    isDirty = true;
                    OnPropertyChanged("Day2");
                }
            }
        }

        public DateTime? StartDate
        {
            get { return startDate; }
            set
            {
                if (startDate != value)
                {
                    startDate = value;
                    isDirty = true;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        public DateTime? EndDate
        {
            get { return endDate; }
            set
            {
                if (endDate != value)
                {
                    endDate = value;
                    isDirty = true;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        public string ShortDescription
        {
            // Once, Weekly and Yearly read date.Value, so a null date throws
            // InvalidOperationException.
            get
            {
                string description;
                switch (type)
                {
                    case ScheduleTypes.Once:
                        description = "Once on " + date.Value.ToShortDateString();
                        break;
                    case ScheduleTypes.Weekly:
                        description = "Weekly on " + date.Value.DayOfWeek;
                        break;
                    case ScheduleTypes.Monthly:
                        description = "Monthly on the " + new DayOfMonth() { Value = day }.Display;
                        if (day2 > 0)
                        {
                            description += " and " + new DayOfMonth() { Value = day2 }.Display;
                        }
                        break;
                    case ScheduleTypes.Yearly:
                        // For example, March 4 gives "Yearly on March 4" in an English culture.
                        description = "Yearly on " + date.Value.ToString("MMMM d");
                        break;
                    default:
                        // Daily and None show only the type name, such as "Daily".
                        description = type.ToString();
                        break;
                }
                if (time.HasValue)
                {
                    // The time is added to today's date to format it in 12-hour form, for example
                    // 13:05 as "1:05 PM" in an English culture.
                    description += " at " + DateTime.Today.Add(time.Value).ToString("h:mm tt");
                }
                return description;
            }
        }

        ///<summary>
        /// The first occurrence on or after from's day, at Time; null if none
        ///</summary>
        public DateTime? GetNextScheduledTime(DateTime from)
        {
            // Only from's date counts, so with from at 15:00 a Daily schedule at 9:00 still
            // returns 9:00 that same day.
            DateTime d = from.Date;
            TimeSpan at = time ?? TimeSpan.Zero;
            if (type == ScheduleTypes.Once)
            {
                // A null date compares as false, giving null.
                return date?.Date >= d ? date.Value.Date + at : (DateTime?)null;
            }
            if (startDate?.Date > d)
            {
                d = startDate.Value.Date;
            }
            // The search spans four years, so a Yearly Feb 29 schedule searched from 2021-03-01
            // finds 2024-02-29. An earlier EndDate ends the search sooner, inclusively, and an
            // EndDate before the start day returns null.
            DateTime last = d.AddYears(4);
            if (endDate?.Date < last)
            {
                last = endDate.Value.Date;
            }
            for (; d <= last; d = d.AddDays(1))
            {
                if (OccursOn(d))
                {
                    return d + at;
                }
            }
            return null;
        }

        bool OccursOn(DateTime d)
        {
            switch (type)
            {
                case ScheduleTypes.Daily:
                    return true;
                case ScheduleTypes.Weekly:
                    // Matches the same weekday as date, never before it; a null date never
                    // matches.
                    return d >= date?.Date && d.DayOfWeek == date.Value.DayOfWeek;
                case ScheduleTypes.Monthly:
                    // A value other than LAST_DAY_OF_MONTH is compared with the day directly, so a
                    // month without that day has no occurrence.
                    return IsDayOfMonth(d, day) || IsDayOfMonth(d, day2);
                case ScheduleTypes.Yearly:
                    // A Feb 29 date matches only in leap years.
                    return d >= date?.Date && d.Month == date.Value.Month && d.Day == date.Value.Day;
                default:
                    return false;
            }
        }

        static bool IsDayOfMonth(DateTime d, byte value)
        {
            // For LAST_DAY_OF_MONTH the day is the month's length, for example 29 in February
            // 2024.
            return d.Day == (value == DayOfMonth.LAST_DAY_OF_MONTH ? DateTime.DaysInMonth(d.Year, d.Month) : value);
        }

        public static bool IsBetween(DateTime? value, DateTime start, DateTime end)
        {
            // Half-open range: start is included and end is excluded; a null value gives false.
            return value >= start && value < end;
        }

        /// <summary>
        /// Throws an Exception with the message of the first failing rule.
        /// </summary>
        public void Validate()
        {
            if (type == ScheduleTypes.None)
                throw new Exception("Please select a schedule type.");
            if ((type == ScheduleTypes.Once || type == ScheduleTypes.Weekly || type == ScheduleTypes.Yearly) && !date.HasValue)
                throw new Exception("Please select a date.");
            if (type == ScheduleTypes.Monthly && day == 0)
                throw new Exception("Please select a day.");
            if (type == ScheduleTypes.Monthly && day2 > 0 && day >= day2)
                throw new Exception("The second day of the month must be greater than the first day of the month.");
            // Checked only when both dates are set, since comparing with null gives false; Once
            // ignores them.
            if (type != ScheduleTypes.Once && startDate >= endDate)
                throw new Exception("The end date must be greater than the start date.");
        }

        public override void SerializeIn(BinaryReader br)
        {
            // Reads in exactly the order SerializeOut writes. Fields are set directly, so no
            // change notification is raised and isDirty is untouched.
            this.type = (ScheduleTypes)br.ReadByte();
            this.date = br.ReadNullableDateTime();
            this.time = br.ReadBoolean() ? new TimeSpan(br.ReadInt64()) : (TimeSpan?)null;
            this.day = br.ReadByte();
            this.day2 = br.ReadByte();
            this.startDate = br.ReadNullableDateTime();
            this.endDate = br.ReadNullableDateTime();
        }

        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write((byte)type);
            // Uses the nullable DateTime overload from BinaryExtensions: a flag byte, then the
            // ToBinary value if present.
            bw.Write(date);
            bw.Write(time.HasValue);
            if (time.HasValue)
            {
                bw.Write(time.Value.Ticks);
            }
            bw.Write(day);
            bw.Write(day2);
            bw.Write(startDate);
            bw.Write(endDate);
            // Writing counts as saving, so the object is no longer dirty.
            this.isDirty = false;
        }
    }
}

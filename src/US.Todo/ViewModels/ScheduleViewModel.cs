/*
 * Exposes a task schedule's fields for editing and validates them one field at a time through
 * IDataErrorInfo, with rules that depend on the schedule type; a null message means the field is
 * valid, and Error is always null.
 */
using System;
using System.ComponentModel;

namespace US.Todo.ViewModels
{
	public class ScheduleViewModel : BaseViewModel, IDataErrorInfo
	{
		public Schedule Schedule { get; private set; }

		public ScheduleViewModel(MyController controller, Schedule schedule)
			: base(controller)
		{
			this.Schedule = schedule;
		}

		/// <summary>
		/// Date, Day and Day2 write straight to the schedule without change notification; only
		/// EndDate raises it, and only when the value differs.
		/// </summary>
		public DateTime? Date
		{
			get { return Schedule.Date; }
			set { Schedule.Date = value; }
		}

		public byte Day
		{
			get { return Schedule.Day; }
			set { Schedule.Day = value; }
		}
		public byte Day2
		{
			get { return Schedule.Day2; }
			set { Schedule.Day2 = value; }
		}

		public DateTime? EndDate
		{
			get { return Schedule.EndDate; }
			set
			{
				if (Schedule.EndDate != value)
				{
					Schedule.EndDate = value;
					OnPropertyChanged("EndDate");
				}
			}
		}

		
		public ScheduleType[] ScheduleTypes
		{ 
			get { return Controller.ScheduleTypes; } 
		}

		public TimeOfDay[] TimesOfDay
		{ 
			get{ return TimeOfDayHelper.TimesOfDay; } 
		}

		public DayOfMonth[] DayOfMonths
		{
			get { return DayOfMonthHelper.DayOfMonths; }
		}

		public string this[string columnName]
		{
			get
			{

				switch (columnName)
				{
					case "Date":
						// The enum is fully qualified because the ScheduleTypes property of this
						// class would otherwise be what the simple name refers to.
						if (Schedule.Type == US.Todo.ScheduleTypes.Once || Schedule.Type == US.Todo.ScheduleTypes.Yearly)
						{
							if (!Schedule.Date.HasValue)
								return "Please select a date.";
						}
						break;

					case "Day":
						if (Schedule.Type == US.Todo.ScheduleTypes.Monthly && Schedule.Day == 0)
							return "Please select a day.";
						break;

					case "Day2":
                        // A Day2 of 0 means no second day and skips the check; Day 15 with Day2
                        // 10, or both 15, fails.
                        if (Schedule.Type == US.Todo.ScheduleTypes.Monthly && Schedule.Day2 > 0 && Schedule.Day >= Schedule.Day2)
                            return "The second day of the month must be greater than the first day of the month.";
						break;

					case "EndDate":
						if (Schedule.Type != US.Todo.ScheduleTypes.Once && Schedule.StartDate != null)
						{
							if (Schedule.EndDate != null && Schedule.StartDate >= Schedule.EndDate)
								return "The end date must be greater than the start date.";
						}
						break;
				}
				return null;
			}
		}



		public string Error
		{
			get { return null; }
		}
	}
}

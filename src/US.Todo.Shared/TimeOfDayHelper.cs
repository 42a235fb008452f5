using System;

namespace US.Todo
{
    ///<summary>
    /// Defines a time of day.
    /// Used by the UI to select a time for a schedule.
    ///</summary>
    public class TimeOfDay
    {
        ///<summary>
        /// TimeSpan that defines the Time of Day in the format HH:MM:SS
        ///</summary>
        public TimeSpan? Value { get; set; }
        ///<summary>
        /// String containing Time in 12 hour format
        ///</summary>
        public string Display
        {
            get
            {
                if(Value == null || !Value.HasValue)
                {
                    return string.Empty;
                }
                // The span is added to today's midnight only to format it, e.g. 13:45 shows as
                // "1:45 PM".
                return DateTime.Today.Add(Value.Value).ToString("h:mm tt");
            }
        }
    }

 

    ///<summary>
    /// Helper Class for Time of Day.
    ///</summary>
	public static class TimeOfDayHelper
	{
        ///<summary>
        /// One day broken up into quarter hour segments
        ///</summary>
		public static TimeOfDay[] TimesOfDay { get; private set; }

        ///<summary>
        /// Creates an array of TimeOfDay objects.
        /// Populating the Value property containing the TimeSpan 
        ///</summary>
		static TimeOfDayHelper()
		{
			TimeSpan current = new TimeSpan();

			// 97 slots: index 0 stays null, and index i holds (i - 1) × 15 minutes, so index 1 is
			// 00:00, index 5 is 01:00 and index 96 is 23:45.
			TimeOfDay[] tod = new TimeOfDay[24 * 4 + 1];
			tod[0] = null;
			for (int i = 1; i < 24*4+1; ++i)
			{
				tod[i] = new TimeOfDay { Value = current };
				current = current.Add(new TimeSpan(0, 15, 0));
			}

			TimesOfDay = tod;
		}
	}
}

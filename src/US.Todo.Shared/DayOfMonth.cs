/*
 * Wraps a day-of-month number and supplies its English ordinal label, with 0 meaning no day and
 * 255 meaning the last day.
 */
using System;

namespace US.Todo
{
    public class DayOfMonth
    {
        public const byte LAST_DAY_OF_MONTH = 255;
        
        public byte Value { get; set; }

        public string Display
        {
            get
            {
                // Only 1, 2, 3, 21, 22 and 23 need their own suffix. 11, 12 and 13 fall to the
                // default, so 12 gives "12th", and 0 gives an empty label.
                switch (this.Value)
                {
                    case 0:
                        return String.Empty;

                    case 1:
                        return "1st";

                    case 2:
                        return "2nd";

                    case 3:
                        return "3rd";

                    case 21:
                        return "21st";

                    case 22:
                        return "22nd";

                    case 23:
                        return "23rd";

                    case LAST_DAY_OF_MONTH:
                        return "Last";

                    default:
                        return this.Value.ToString() + "th";
                }
            }
        }

        public DayOfMonth()
        {
        }
    }
}

/*
 * Builds, once, a fixed list of 30 choices: values 0 to 28 at the matching indexes, then the
 * last-day marker at index 29.
 */
namespace US.Todo
{
	public static class DayOfMonthHelper
	{
        public static DayOfMonth[] DayOfMonths { get; private set; }

        static DayOfMonthHelper()
        {
            DayOfMonths = new DayOfMonth[30];

            for (byte i = 0; i < 29; i++)
            {
                DayOfMonths[i] = new DayOfMonth() { Value = i };
            }

            DayOfMonths[29] = new DayOfMonth() { Value=DayOfMonth.LAST_DAY_OF_MONTH };
        }
	}
}

/*
 * Binding converter that turns a bound value into its runtime Type, or null when the value is
 * null; it works one way only, so ConvertBack always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace US.Todo
{
	public class DataTypeConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            return value.GetType();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
			throw new NotSupportedException();
		}
	}
}

/*
 * A WPF validation rule for email addresses: an empty or null value fails with "Enter a value", a
 * regex match passes, and anything else fails.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace US.Todo.Views
{
    public class EmailValidationRule : ValidationRule
    {
        private static Regex regex = new Regex("(?i:^[A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,}$)");

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string throws InvalidCastException here.
            string email = (string)value;

            if(String.IsNullOrEmpty(email))
            {
                return new ValidationResult(false, "Enter a value");
            }

            if(regex.IsMatch(email))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Invalid email address"); 
        }
    }
}

/*
 * Binding validation rule for passwords: null or empty input fails with "Enter a value", fewer
 * than 4 characters fails with a length message, and anything else passes. Example: "abc" fails
 * and "abcd" passes.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace US.Todo.Views
{
    public class PasswordValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string input = (string)value;

            if (String.IsNullOrEmpty(input) == true)
            {
                return new ValidationResult(false, "Enter a value");
            }

            if (input.Length >= 4)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Your password must contain at least 4 characters");
        }
    }
}

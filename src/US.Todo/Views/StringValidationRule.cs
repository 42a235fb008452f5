/*
 * Binding validation rule that passes any string containing a non-whitespace character; null,
 * empty or whitespace-only input fails with "Enter a value".
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace US.Todo.Views
{
    public class StringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string input = (string)value;

            if (String.IsNullOrWhiteSpace(input) == false)
            {
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, "Enter a value");
            }
        }
    }
}

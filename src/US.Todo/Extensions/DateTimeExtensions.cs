/*
 * Formats a DateTime as its short date and short time, joined by one space, in the current
 * culture.
 */
using System;

namespace System
{
    public static class DateTimeExtensions
    {
        public static string ToShortString(this DateTime dt)
        {
            return dt.ToShortDateString() + " " + dt.ToShortTimeString();
        }
    }
}

/*
 * Returns midnight of the latest day on or before dt that falls on startOfWeek, e.g. Wednesday
 * with Monday gives Monday.
 */
using System;

namespace Valdafen
{
    public static class DateTimeExtensions
    {
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            int diff = dt.DayOfWeek - startOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }
    }
}

using System;
using System.Globalization;

namespace Brinevex.Common
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The first day of the date's week, on the current culture's first day of the week.
        /// </summary>
        public static DateTime ToWeekStart(this DateTime date)
        {
            var offset = ((int)date.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
            return date.Date.AddDays(-offset);
        }

        public static DateTime ToMonthStart(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime ToYearStart(this DateTime date)
        {
            return new DateTime(date.Year, 1, 1);
        }
    }
}

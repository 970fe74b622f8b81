using System;

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        public static DateTime NowForServices()
        {
            return DateTime.Now;
        }

        public static DateTime TodayForServices()
        {
            return DateTime.Today;
        }

        /// <summary>
        /// Whether the first date's day is the second's or an earlier one.
        /// </summary>
        public static bool IsOnOrBefore(DateTime date, DateTime other)
        {
            return date.Date <= other.Date;
        }
    }
}

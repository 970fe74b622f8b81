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
    }
}

// Stand-in for the host's localisation helper.
using System;
using System.Globalization;

namespace VALNEVIK.Huxley.Core
{
    public static class LocalisationHelper
    {
        public static string GetFormattedDateShort(DateTime date, CultureInfo culture)
        {
            return date.ToString("d", culture);
        }
    }
}

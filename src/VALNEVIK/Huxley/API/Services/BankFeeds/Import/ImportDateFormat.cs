/*
 * Tells an import which order day, month and year take.
 */
namespace VALNEVIK.Huxley.API.Services.BankFeeds.Import
{
    public enum ImportDateFormat
    {
        DayMonthYear,
        MonthDayYear,
        YearMonthDay
    }
}

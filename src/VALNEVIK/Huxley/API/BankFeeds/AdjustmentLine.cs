/*
 * Holds one adjustment line's account, amount, tax code, unit count, description and job, each of
 * which may be null.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public class AdjustmentLine
    {
        public int? AccountId { get; set; }
        public decimal? Amount { get; set; }
        public int? TaxCodeId { get; set; }
        public decimal? UnitCount { get; set; }
        public string Description { get; set; }
        public int? JobId { get; set; }
    }
}

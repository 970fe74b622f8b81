/*
 * Plain settable data for one allocation line.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// One account line of an allocation.
    /// </summary>
    public class BankTransactionAllocationJournalLine
    {
        /// <summary>
        /// Account and tax code are plain ints, so they read zero when unset, unlike the nullable
        /// amount, units and job.
        /// </summary>
        public int AccountId { get; set; }
        public int TaxCodeId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? UnitCount { get; set; }
        public string Description { get; set; }
        public int? JobId { get; set; }
    }
}

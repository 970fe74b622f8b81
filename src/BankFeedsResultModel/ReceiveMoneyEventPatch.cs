/*
 * Patch model for a receive-money event. The header carries account, card, date, memo and
 * tax-inclusive flag, and each entry in Lines names an account, amount, tax code, job, unit count
 * and record id. Every value, line values included, is nullable, so any of them may be left unset.
 */
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    public class ReceiveMoneyPatch
    {
        public int? AccountId { get; set; }
        public int? CardId { get; set; }
        public DateTime? DateOccurred { get; set; }
        public string Description { get; set; }
        public bool? IsTaxInclusive { get; set; }
        public ReceiveMoneyLinePatch[] Lines { get; set; }
        public string Memo { get; set; }
        public int? OriginalReceiveMoneyId { get; set; }
    }

    public class ReceiveMoneyLinePatch
    {
        public string Description { get; set; }
        public int? AccountId { get; set; }
        public decimal? Amount { get; set; }
        public int? TaxCodeId { get; set; }
        public int? RecordID { get; set; }
        public decimal? UnitCount { get; set; }
        public int? JobId { get; set; }
    }
}

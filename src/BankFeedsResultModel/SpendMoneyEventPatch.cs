/*
 * Patch model for a spend-money event, with header fields and an array of SpendMoneyLinePatch
 * lines. Unlike the receive-money patch, DateOccurred and IsReportable in the header and RecordID
 * and TaxCodeId on each line are non-nullable. When unset they therefore read as
 * DateTime.MinValue, false and zero.
 */
using System;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    public class SpendMoneyPatch
    {
        public DateTime DateOccurred { get; set; }
        public bool? IsTaxInclusive { get; set; }
        public string Memo { get; set; }
        public string Description { get; set; }
        public int? AccountId { get; set; }
        public int? AccountCode { get; set; }
        public int? CardId { get; set; }
        public int? OriginalSpendMoneyId { get; set; }
        public bool IsReportable { get; set; }
        public string StatementText { get; set; }
        public Guid? Uid { get; set; }
        public SpendMoneyLinePatch[] Lines { get; set; }
    }

    public class SpendMoneyLinePatch
    {
        public string Description { get; set; }
        public int? AccountId { get; set; }
        public int RecordID { get; set; }
        public decimal? UnitCount { get; set; }
        public int? JobId { get; set; }
        public decimal? Amount { get; set; }
        public int TaxCodeId { get; set; }
    }
}

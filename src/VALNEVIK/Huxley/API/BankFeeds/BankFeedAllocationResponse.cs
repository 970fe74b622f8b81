/*
 * Holds the allocation result for one bank feed transaction: an error, or the business event,
 * journal line, account and tax code it was allocated to. The reportable flag and the event ids
 * are optional.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public class BankFeedAllocationResponse : IBankFeedAllocationResponse
    {
        public int BankFeedTransactionId { get; set; }
        public IBankTransactionOperationError Error { get; set; }
        public int? BusinessEventId { get; set; }
        public BusinessEventOfType BusinessEventType { get; set; }
        public string EventIdentifier { get; set; }
        public int? JournalLineId { get; set; }
        public string AllocateOrMatch { get; set; }
        public bool? IsReportable { get; set; }
        public bool HasQuantity { get; set; }
        public int? AccountId { get; set; }
        public string TaxCode { get; set; }
    }
}

/*
 * Response for an adjustment to one bank feed transaction; only the transaction id is
 * non-nullable, and the event, journal line and rule links may all be absent.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel
{
    public class AdjustmentResponse
    {
        public int BankFeedTransactionId { get; set; }
        public BusinessEventOfType? BusinessEventOfType { get; set; }
        public int? JournalLineId { get; set; }
        public int? BusinessEventId { get; set; }
        public string EventId { get; set; }
        public int? BankFeedRuleId { get; set; }
    }

}

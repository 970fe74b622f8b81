/*
 * Settable implementation of IBankTransactionApprovalLine. Here the transaction id and the
 * matching type are both nullable, so a line may leave either one unset.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public class BankTransactionApprovalLine : IBankTransactionApprovalLine
    {
        public int? BankFeedTransactionId { get; set; }
        public BusinessEventOfType BusinessEventType { get; set; }
        public int? BusinessEventId { get; set; }
        public int? JournalLineId { get; set; }
        public string EventId { get; set; }
        public BankFeedMatchingType? MatchingType { get; set; }
    }
}

/*
 * Read-only view of an approval line in which only the journal line id has a setter. The
 * transaction id and matching type may be null.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankTransactionApprovalLine
    {
        int? BankFeedTransactionId { get; }
        BusinessEventOfType BusinessEventType { get; }
        int? BusinessEventId { get; }
        int? JournalLineId { get; set; }
        string EventId { get; }
        BankFeedMatchingType? MatchingType { get; }
    }
}

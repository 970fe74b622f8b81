/*
 * Read-only view of an approval line, except that the journal line, business event and event id
 * can be set.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedApproveJournalLine
    {
        int BankFeedTransactionId { get; }
        int? JournalLineId { get; set; }
        int? BusinessEventId { get; set; }
        string EventId { get; set; }
        int? BankFeedRuleId { get; }
        BankFeedMatchingType MatchingType { get; }
    }
}

/*
 * Settable implementation of IBankFeedApproveJournalLine. It links a bank feed transaction to a
 * journal line, a business event or a rule, and records how it was matched.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public class BankFeedApproveJournalLine : IBankFeedApproveJournalLine
    {
        public int BankFeedTransactionId { get; set; }
        public int? JournalLineId { get; set; }
        public int? BusinessEventId { get; set; }
        public string EventId { get; set; }
        public int? BankFeedRuleId { get; set; }
        public BankFeedMatchingType MatchingType { get; set; }
    }
}

using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// The link of an approved bank transaction to a journal line.
    /// </summary>
    public interface IBankFeedJournalLine
    {
        int Id { get; }
        int BankFeedTransactionId { get; }
        int JournalLineId { get; }

        /// <summary>
        /// A BankFeedMatchingType value.
        /// </summary>
        int MatchingType { get; }

        IJournalLine JournalLine { get; }
    }
}

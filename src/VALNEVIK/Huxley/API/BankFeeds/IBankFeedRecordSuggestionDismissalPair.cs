/*
 * Pairs a bank feed transaction with a business event, both as required ids.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedRecordSuggestionDismissalPair
    {
        int BankFeedTransactionId { get; }
        int BusinessEventId { get; }
    }
}

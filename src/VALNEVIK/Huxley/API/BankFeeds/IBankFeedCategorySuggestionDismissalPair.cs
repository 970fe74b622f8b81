/*
 * Pairs a bank feed transaction with an account, both as required ids.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedCategorySuggestionDismissalPair
    {
        int BankFeedTransactionId { get; }
        int AccountId { get; }
    }
}

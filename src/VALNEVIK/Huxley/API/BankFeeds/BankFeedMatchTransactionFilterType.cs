/*
 * The views a match filter chooses between: match, record or exchange.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum BankFeedMatchTransactionFilterType
    {
        Match,
        Record,
        Exchange
    }
}

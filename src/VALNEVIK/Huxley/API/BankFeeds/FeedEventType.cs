/*
 * Feed event types, with balance statement as 1; BankFeedEventType holds the other stored types, 2
 * and 3.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum FeedEventType
    {
        BalanceStatement = 1
    }
}

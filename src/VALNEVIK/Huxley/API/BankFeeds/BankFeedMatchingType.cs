/*
 * How a bank transaction was matched, with fixed numeric values from zero to five.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum BankFeedMatchingType
    {
        Manual = 0,
        Match = 1,
        CreateBusinessEvent = 2,
        AutoCreateEventMatching = 3,
        Post = 4,
        Auto = 5
    }
}

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum FeedTransactionStatus
    {
        New,
        NotCategorised,
        NotMatched,
        NotLinked,
        NotImported,
        Added,
        PerfectMatch,
        Approved,
        Unreconciled,
        Hidden,
        Exchange
    }
}

namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// A bank transaction is stored as not yet approved under the name of the path that brought it in, and is
    /// offered for matching until it is approved, and then until it is reconciled.
    /// </summary>
    public enum FeedTransactionStatus
    {
        New = 0,
        NotCategorised = New,
        NotMatched = New,
        NotLinked = New,
        NotImported = New,
        PerfectMatch = New,
        Approved = 1,
        Added = Approved,
        Unreconciled = Approved,
        Hidden = 2,
        Exchange = 3
    }
}

namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// A feed's account and its transactions, handed in by the caller for import.
    /// </summary>
    public interface IBankFeedImportObject
    {
        string FeedId { get; }

        IBankFeedImportAccount Account { get; }
    }
}

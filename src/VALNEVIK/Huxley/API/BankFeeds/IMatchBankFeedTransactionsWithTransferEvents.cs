namespace VALNEVIK.Huxley.API.BankFeeds
{
    /// <summary>
    /// A bank transaction of the account paired with a transfer event of the same amount.
    /// </summary>
    public interface IMatchBankFeedTransactionsWithTransferEvents
    {
        int BankFeedTransactionId { get; }
        int BusinessEventId { get; }
    }
}

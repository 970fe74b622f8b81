/*
 * Pairs the from and to bank feed transactions of a transfer.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IMatchMultiBankTransactionsToCreateTransfer
    {
        int FromBankFeedTransactionId { get; }
        int ToBankFeedTransactionId { get; }
    }
}

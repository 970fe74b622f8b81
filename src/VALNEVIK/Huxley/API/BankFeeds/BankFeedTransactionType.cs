/*
 * Kinds of bank feed transaction, with NotSet as the zero default.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public enum BankFeedTransactionType
    {
        NotSet,
        DepositTransaction,
        WithdrawalTransaction,
        TransferTransaction,
        Cheque
    }
}

/*
 * Pairs a bank feed transaction with a journal line by id.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IMatchBankTransactionsWithJournalLines
    {
        int BankFeedTransactionId { get; }
        int JournalLineId { get; }
    }
}

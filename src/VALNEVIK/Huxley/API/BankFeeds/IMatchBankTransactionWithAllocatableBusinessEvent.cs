/*
 * Pairs a bank transaction with a business event that has a balance due. The amount to allocate is
 * the only value that can be set.
 */
namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IMatchBankTransactionWithAllocatableBusinessEvent
    {
        int BankFeedTransactionId { get; }
        decimal BankFeedTransactionAmount { get; }
        string BankFeedTransactionDescription { get; }
        int BusinessEventId { get; }
        string BusinessEventDescription { get; }
        decimal BalanceDue { get; }
        decimal AmountToAllocate { get; set; }
    }
}

/*
 * Links a bank feed transaction to a business event by their two ids.
 */
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class MatchBankFeedTransactionsWithTransferEvents : IMatchBankFeedTransactionsWithTransferEvents
    {
        public int BankFeedTransactionId { get; set; }
        public int BusinessEventId { get; set; }
    }
}

/*
 * Pairs two bank feed transactions on different accounts as the source and target of a proposed
 * transfer. A single Amount applies to both sides.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class MatchMultiBankTransactionsToCreateTransfer : IMatchMultiBankTransactionsToCreateTransfer
    {
        public int FromBankFeedTransactionId { get; set; }
        public int ToBankFeedTransactionId { get; set; }
        public int FromAccountId { get; set; }
        public int ToAccountId { get; set; }
        public decimal Amount { get; set; }
        public DateTime FromBankFeedTransactionDate { get; set; }
        public DateTime ToBankFeedTransactionDate { get; set; }
    }
}

/*
 * Carries a rule-based proposal for a bank feed transaction, giving the rule's id, type, memo,
 * optional card, date and amount.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class MatchBankTransactionsProposedFromRule : IBankFeedMatchProposedLine
    {
        public int BankFeedTransactionId { get; set; }
        public int BankFeedRuleId { get; set; }
        public BankFeedRuleType BankFeedRuleType { get; set; }
        public string Memo { get; set; }
        public int? CardId { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
    }
}

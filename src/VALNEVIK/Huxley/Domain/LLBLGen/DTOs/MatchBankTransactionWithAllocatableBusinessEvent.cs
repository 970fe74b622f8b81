/*
 * Carries a proposed match between a bank feed transaction and an open business event, with that
 * event's balance due and the amount to allocate.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class MatchBankTransactionWithAllocatableBusinessEvent : IMatchBankTransactionWithAllocatableBusinessEvent
    {
        public int BankFeedTransactionId { get; set; }
        public decimal BankFeedTransactionAmount { get; set; }
        public string BankFeedTransactionDescription { get; set; }
        public DateTime BankFeedTransactionDate { get; set; }
        public int BusinessEventId { get; set; }
        public string BusinessEventDescription { get; set; }
        public BusinessEventOfType EventType { get; set; }
        public decimal BalanceDue { get; set; }
        /// <summary>
        /// AmountToAllocate is stored apart from BalanceDue and from the transaction amount, so
        /// none of these values is derived here from the others.
        /// </summary>
        public decimal AmountToAllocate { get; set; }
        public bool IsCredit { get; set; }
        public int CardId { get; set; }
        public string TextField { get; set; }
    }
}

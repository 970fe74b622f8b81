/*
 * Carries the display data for one bank feed transaction. AccountId is nullable, so a line need
 * not be tied to an account.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class BankFeedTransactionLine : IBankFeedTransactionLine
    {
        public int BankFeedTransactionId { get; set; }
        public int? AccountId { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public bool IsCredit { get; set; }
        public string Description { get; set; }
        public string DescriptionDisplay { get; set; }
    }
}

/*
 * Carries a proposed match between a bank feed transaction and a journal line, with fields from
 * both sides for display.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.Domain.LLBLGen.DTOs
{
    public class MatchBankTransactionsWithJournalLines : IMatchBankTransactionsWithJournalLines
    {
        public int BankFeedTransactionId { get; set; }
        public int JournalLineId { get; set; }
        public DateTime BankFeedTransactionDate { get; set; }
        /// <summary>
        /// The journal date, the journal amount and BusinessEventId are nullable, while the bank
        /// feed values are always present.
        /// </summary>
        public DateTime? JournalTransactionDateOccurred { get; set; }
        public BusinessEventOfType JournalLineType { get; set; }
        public int? BusinessEventId { get; set; }
        public string BankFeedTransactionDescription { get; set; }
        public bool BankFeedTransactionIsCredit { get; set; }
        public decimal BankFeedTransactionAmount { get; set; }
        public decimal? JournalLineAmount { get; set; }
        /// <summary>
        /// IsIndividual sits beside FirstName, Surname and CompanyName, so consumers can pick
        /// between a person's name and a company name.
        /// </summary>
        public bool IsIndividual { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// InvoiceNumbers is null until assigned, and nothing here initialises it.
        /// </summary>
        public List<string> InvoiceNumbers { get; set; }
        public bool IsMatchedByRefundRule { get; set; }
    }
}

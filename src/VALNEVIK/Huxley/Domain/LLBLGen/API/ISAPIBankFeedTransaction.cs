/*
 * Defines a bank feed transaction within an event, with its amount, its credit flag, several
 * free-text fields and its matching status.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.Domain.LLBLGen.API
{
    public interface ISAPIBankFeedTransaction
    {
        int Id { get; }
        int BankFeedEventId { get; set; }
        string TranslatorTransactionId { get; set; }
        int TransactionCode { get; set; }
        DateTime Date { get; set; }
        decimal Amount { get; set; }
        bool IsCredit { get; set; }
        string OtherParty { get; set; }
        string Reference { get; set; }
        string Analysis { get; set; }
        string Particulars { get; set; }
        string Description { get; set; }
        string TextField { get; set; }
        /// <summary>
        /// DescriptionDisplay is read-only on this contract, unlike Description, so implementations
        /// supply it themselves.
        /// </summary>
        string DescriptionDisplay { get; }
        string Note { get; set; }
        FeedTransactionStatus FeedTransactionStatus { get; set; }
    }
}

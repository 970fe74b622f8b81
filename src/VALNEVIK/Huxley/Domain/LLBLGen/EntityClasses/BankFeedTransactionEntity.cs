/*
 * Holds one bank feed transaction, both as the bank feed API's transaction and as an IRow.
 * RecordId is its single key: Id and IRow.RowId read it, and setting RowId writes it.
 */
using System;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedTransactionEntity : ISAPIBankFeedTransaction, IRow
    {
        public int RecordId { get; set; }
        public int Id => RecordId;
        public int BankFeedEventId { get; set; }
        public string TranslatorTransactionId { get; set; }
        public int TransactionCode { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public bool IsCredit { get; set; }
        public string OtherParty { get; set; }
        public string Reference { get; set; }
        public string Analysis { get; set; }
        public string Particulars { get; set; }
        public string Description { get; set; }
        public string TextField { get; set; }
        /// <summary>
        /// A null or empty TextField falls back to Description: TextField "" with Description
        /// "Rent" displays "Rent".
        /// </summary>
        public string DescriptionDisplay => string.IsNullOrEmpty(TextField) ? Description : TextField;
        public string Note { get; set; }
        public FeedTransactionStatus FeedTransactionStatus { get; set; }

        int IRow.RowId { get => RecordId; set => RecordId = value; }
    }
}

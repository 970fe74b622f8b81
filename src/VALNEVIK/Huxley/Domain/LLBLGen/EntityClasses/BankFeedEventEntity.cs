/*
 * Stores a bank feed event as a row and buffers the transactions added to it in a list. Those
 * transactions are persisted separately as rows of their own.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedEventEntity : ISAPIBankFeedEvent, IRow
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public int BankFeedAccountId { get; set; }
        public long? TranslatorBalanceId { get; set; }
        public DateTime? BalanceDate { get; set; }
        public decimal? BalanceAmount { get; set; }
        public decimal? ClosingBalanceAmount { get; set; }
        public decimal AccruedCreditInterest { get; set; }
        public decimal AccruedDebitInterest { get; set; }

        /// <summary>
        /// The transactions added to the event before it is saved; stored as rows of their own.
        /// </summary>
        public List<BankFeedTransactionEntity> BankFeedTransactions { get; } = new List<BankFeedTransactionEntity>();

        /// <summary>
        /// The row key maps to Id.
        /// </summary>
        int IRow.RowId { get => Id; set => Id = value; }

        public void AddBankFeedTransaction(ISAPIBankFeedTransaction bankFeedTransaction)
        {
            // An argument that is not a BankFeedTransactionEntity throws InvalidCastException. A
            // null argument passes the cast and is added as a null entry. Duplicates are not
            // checked.
            BankFeedTransactions.Add((BankFeedTransactionEntity)bankFeedTransaction);
        }
    }
}

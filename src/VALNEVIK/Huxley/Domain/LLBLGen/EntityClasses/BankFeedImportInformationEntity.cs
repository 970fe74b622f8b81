/*
 * Stores a bank feed import record as a row, keyed by Id and linked to its event by
 * BankFeedEventId.
 */
using System;
using VALNEVIK.Huxley.Data.InMemory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BankFeedImportInformationEntity : ISAPIBankFeedImportInformation, IRow
    {
        public int Id { get; set; }
        public int BankFeedEventId { get; set; }
        public string FileName { get; set; }
        public int UserId { get; set; }
        public DateTime ImportedDate { get; set; }
        public DateTime FirstTransactionDate { get; set; }
        public DateTime LastTransactionDate { get; set; }

        int IRow.RowId { get => Id; set => Id = value; }
    }
}

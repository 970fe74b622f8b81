// Stand-in for the accounting engine's journal line row.
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class JournalLineEntity : IJournalLine, IRow
    {
        public int Id { get; set; }
        public int JournalTransactionId { get; set; }
        public int AccountId { get; set; }
        public bool IsCredit { get; set; }
        public decimal? Amount { get; set; }
        public bool Cleared { get; set; }
        public DateTime? ReconciledDate { get; set; }
        public JournalTransactionEntity JournalParent { get; set; }

        IJournalTransaction IJournalLine.JournalParent => JournalParent;
        int IRow.RowId { get => Id; set => Id = value; }
    }
}

// Stand-in for the accounting engine's journal transaction row.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class JournalTransactionEntity : IJournalTransaction, IRow
    {
        public int Id { get; set; }
        public int? BusinessEventId { get; set; }
        public string EventIdentifier { get; set; }
        public DateTime? DatePosted { get; set; }
        public DateTime? DateOccurred { get; set; }
        public SourceJournalType JournalType { get; set; }
        public BusinessEventStatus Status { get; set; }
        public BusinessEventEntity BusinessEvent { get; set; }
        public List<JournalLineEntity> JournalLines { get; set; } = new List<JournalLineEntity>();

        IEnumerable<IJournalLine> IJournalTransaction.JournalLines => JournalLines;
        int IRow.RowId { get => Id; set => Id = value; }
    }
}

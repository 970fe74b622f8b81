// Stand-in for the accounting engine's bill payment event.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class PayBillEvent : IRow, IBaseTransferEvent
    {
        public int Id { get; set; }
        public string EventId { get; set; }
        public int? AccountId { get; set; }
        public int? CardId { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public int? BFCreationRuleId { get; set; }
        public DeliveryIntention DeliveryIntention { get; set; }
        public List<PayBillLine> Lines { get; set; } = new List<PayBillLine>();
        public Dictionary<string, PropertyObject> Properties { get; set; } = new Dictionary<string, PropertyObject>();
        public IEnumerable<IJournalTransaction> JournalTransaction { get; set; } = new List<IJournalTransaction>();

        int IRow.RowId { get => Id; set => Id = value; }
    }
}

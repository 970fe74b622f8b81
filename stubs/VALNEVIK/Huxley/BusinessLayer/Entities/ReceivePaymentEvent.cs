// Stand-in for the accounting engine's invoice payment event.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class ReceivePaymentEvent : IRow, IBaseTransferEvent
    {
        public int Id { get; set; }
        public string EventId { get; set; }
        public int? AccountId { get; set; }
        public int? CardId { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public int? BFCreationRuleId { get; set; }
        public List<ReceivePaymentToSaleEventLine> Lines { get; set; } = new List<ReceivePaymentToSaleEventLine>();
        public Dictionary<string, PropertyObject> Properties { get; set; } = new Dictionary<string, PropertyObject>();

        int IRow.RowId { get => Id; set => Id = value; }
    }

    public class ReceivePaymentToSaleEventLine
    {
        public int? AccountId { get; set; }
        public decimal? Amount { get; set; }
        public int? SaleEventId { get; set; }
        public DateTime? Date { get; set; }
    }
}

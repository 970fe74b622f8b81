// Stand-in for the accounting engine's business event row: invoices, bills, payments, spend and receive money,
// transfers.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses
{
    public class BusinessEventEntity : IRow
    {
        public int Id { get; set; }
        public BusinessEventOfType EventOfType { get; set; }
        public BusinessEventType Type { get; set; }
        public BusinessEventStatus Status { get; set; }

        /// <summary>
        /// The event's number, e.g. the invoice or bill number.
        /// </summary>
        public string EventId { get; set; }

        public int? CardId { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal BalanceDue { get; set; }
        public int? BfcreationRuleId { get; set; }

        /// <summary>
        /// For a payment or refund, the invoices and bills it settles.
        /// </summary>
        public List<int> SettledEventIds { get; set; } = new List<int>();

        int IRow.RowId { get => Id; set => Id = value; }
    }
}

// Stand-in for the accounting engine's base of its invoice and bill events.
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public abstract class DocumentEvent : IBaseTransferEvent
    {
        public int Id { get; set; }
        public string EventId { get; set; }
        public int? CardId { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public int? BFCreationRuleId { get; set; }
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// The invoice or bill a reversal reverses.
        /// </summary>
        public int? ReversedEventId { get; set; }
    }
}

// Stand-in for the accounting engine's purchase event: a bill, or the reversal of one.
using System;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class PurchaseEvent : IBaseTransferEvent
    {
        public int Id { get; set; }
        public string EventId { get; set; }
        public int? CardId { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public int? BFCreationRuleId { get; set; }
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// The bill a reversal reverses.
        /// </summary>
        public int? ReversedEventId { get; set; }
    }
}

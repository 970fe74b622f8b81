// Stand-in for the accounting engine's sale event: an invoice, or a discount given on one.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class SaleEvent : ISaleEvent
    {
        public int Id { get; set; }
        public string EventId { get; set; }
        public int? CardId { get; set; }
        public string Memo { get; set; }
        public DateTime DateOccurred { get; set; }

        /// <summary>
        /// The amount a discount takes off its invoice's balance.
        /// </summary>
        public decimal Discount { get; set; }

        public IDictionary<string, PropertyObject> Properties { get; } = new Dictionary<string, PropertyObject>();
    }
}

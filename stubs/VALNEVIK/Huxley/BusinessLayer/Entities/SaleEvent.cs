// Stand-in for the accounting engine's sale event: an invoice, a discount given on one, or the reversal of one.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class SaleEvent : DocumentEvent, ISaleEvent
    {
        /// <summary>
        /// The amount a discount takes off its invoice's balance.
        /// </summary>
        public decimal Discount { get; set; }

        public IDictionary<string, PropertyObject> Properties { get; } = new Dictionary<string, PropertyObject>();
    }
}

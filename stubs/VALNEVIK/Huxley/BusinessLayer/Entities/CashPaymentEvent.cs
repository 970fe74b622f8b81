// Stand-in for the accounting engine's spend money event.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class CashPaymentEvent : ICashPaymentEvent, IRow
    {
        public int RecordID { get; set; }
        public int Id => RecordID;
        public Guid UID { get; set; }
        public string EventId { get; set; }
        public int? AccountId { get; set; }
        public int? CardId { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public string Text01 { get; set; }
        public int DeliveryIntention { get; set; }
        public bool? TaxablePaymentsReporting { get; set; }
        public int? CategoryId { get; set; }
        public int? BFCreationRuleId { get; set; }
        public int? ConnectedBusinessEventId { get; set; }
        public bool IsNew => RecordID <= 0;
        public List<ICashPaymentEventLineBase> Lines { get; set; } = new List<ICashPaymentEventLineBase>();
        public Dictionary<string, PropertyObject> Properties { get; set; } = new Dictionary<string, PropertyObject>();

        IList<ICashPaymentEventLineBase> ICashPaymentEvent.Lines => Lines;
        IDictionary<string, PropertyObject> ICashPaymentEvent.Properties => Properties;
        int IRow.RowId { get => RecordID; set => RecordID = value; }
    }
}

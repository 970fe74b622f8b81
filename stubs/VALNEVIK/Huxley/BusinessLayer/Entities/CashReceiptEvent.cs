// Stand-in for the accounting engine's receive money event.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Data.InMemory;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class CashReceiptEvent : ICashReceiptEvent, IRow
    {
        public int RecordID { get; set; }
        public int Id => RecordID;
        public string EventId { get; set; }
        public int? AccountId { get; set; }
        public int? CardId { get; set; }
        public DateTime DateOccurred { get; set; }
        public string Memo { get; set; }
        public string Description { get; set; }
        public int? CategoryId { get; set; }
        public int? BFCreationRuleId { get; set; }
        public int? ConnectedBusinessEventId { get; set; }
        public IPaymentDetails PaymentBankingDetails { get; set; }
        public bool IsNew => RecordID <= 0;
        public List<ICashReceiptEventLineBase> Lines { get; set; } = new List<ICashReceiptEventLineBase>();
        public Dictionary<string, PropertyObject> Properties { get; set; } = new Dictionary<string, PropertyObject>();

        IList<ICashReceiptEventLineBase> ICashReceiptEvent.Lines => Lines;
        IDictionary<string, PropertyObject> ICashReceiptEvent.Properties => Properties;
        int IRow.RowId { get => RecordID; set => RecordID = value; }
    }
}

// Stand-in for the accounting engine's invoice payment container for bank feeds.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class BankFeedReceivePaymentContainer : IReceivePaymentContainer
    {
        public ReceivePaymentEvent ReceivePayment { get; set; }
        public string CardName { get; set; }
        public string SettleMemoText { get; set; }
        public string BUSINESSEVENTPROPERTY_CREATEDBYSCREEN { get; set; }
        public Dictionary<ISaleEvent, KeyValuePair<int, bool>> SaleDiscount { get; set; }
    }

    public class ReceivePaymentResult
    {
        public int? SavedReceivePaymentId { get; set; }
        public string SavedReceivePaymentEventId { get; set; }
    }
}

// Stand-in for the accounting engine's bill payment container.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.BusinessLayer.Entities
{
    public class PayBillContainer : IPayBillContainer
    {
        public Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> DiscountList { get; set; }
        public PayBillEvent PayBill { get; set; }
        public DateTime DateOccured { get; set; }
        public KeyValuePair<string, PropertyObject> IsTaxInclusiveOnScreen { get; set; }
        public KeyValuePair<string, PropertyObject> DiscountCreatedByScreen { get; set; }
        public string TransactionsAutoIncrement { get; set; }
        public string CardName { get; set; }
    }

    public class PayBillContainerObject
    {
        public PayBillContainer ObjectContainer { get; set; }
    }

    public class PayBillResult
    {
        public PayBillEvent PayBill { get; set; }
    }
}

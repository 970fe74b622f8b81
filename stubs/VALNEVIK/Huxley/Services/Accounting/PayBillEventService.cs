// Stand-in for the accounting engine's bill payment service and its container service.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.Services.Accounting
{
    /// <summary>
    /// A payment lowers the balance due of each bill it pays, and a discount taken with it lowers it further.
    /// </summary>
    [RegisterProfiledType(typeof(IIntPayBillEventService))]
    [RegisterProfiledType(typeof(IPayBillEventService))]
    [RegisterProfiledType(typeof(IPayBillContainerService))]
    public class PayBillEventService : EventServiceBase<PayBillEvent>, IIntPayBillEventService, IPayBillEventService, IPayBillContainerService
    {
        public PayBillEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override BusinessEventOfType EventOfType => BusinessEventOfType.BillPayment;
        protected override BusinessEventType HeaderType => BusinessEventType.Other;
        protected override SourceJournalType JournalType => SourceJournalType.CashPaymentJournal;
        protected override bool BankIsCredit => true;

        public PayBillEvent GetNewItem()
        {
            return new PayBillEvent();
        }

        public PayBillLine GetNewEventLine()
        {
            return new PayBillLine();
        }

        public PayBillLine GetNewOrderLine()
        {
            return new PayBillLine();
        }

        public PayBillContainerObject GetNewPayBillContainerObject(PayBillEvent payBill, int? accountId)
        {
            return new PayBillContainerObject
            {
                ObjectContainer = new PayBillContainer
                {
                    PayBill = payBill ?? new PayBillEvent { AccountId = accountId },
                    DiscountList = new Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>>()
                }
            };
        }

        public void ProcessContainerPayBill(IPayBillContainer container, out PayBillResult result)
        {
            var payBillContainer = (PayBillContainer)container;
            var payment = InsertItem(payBillContainer.PayBill);
            foreach (var discount in payBillContainer.DiscountList.Where(d => d.Value.Value == PurchaseRegisterType.Bill))
            {
                Ledger.Settle(Database, discount.Key, discount.Value.Key);
            }

            payment.JournalTransaction = Ledger.Transactions(Database, payment.Id);
            result = new PayBillResult { PayBill = payment };
        }

        protected override int? BankAccountId(PayBillEvent item)
        {
            return item.AccountId;
        }

        protected override int? CardId(PayBillEvent item)
        {
            return item.CardId;
        }

        protected override IList<Tuple<int?, decimal>> Allocations(PayBillEvent item)
        {
            return item.Lines.Select(line => Tuple.Create(line.AccountId, line.Amount.Value)).ToList();
        }

        protected override void Settle(PayBillEvent item, int sign)
        {
            item.Lines.Where(line => line.PurchaseEventId > 0).ToList().ForEach(line => Ledger.Settle(Database, line.PurchaseEventId, sign * line.Amount.Value));
        }

        protected override List<int> SettledEventIds(PayBillEvent item)
        {
            return item.Lines.Where(line => line.PurchaseEventId > 0).Select(line => line.PurchaseEventId).Distinct().ToList();
        }

        protected override PayBillEvent Copy(PayBillEvent item)
        {
            var copy = Ledger.Clone(item);
            copy.Lines = item.Lines.Select(line =>
            {
                var lineCopy = Ledger.Clone(line);
                lineCopy.Amount = new LineAmount { Value = line.Amount.Value };
                return lineCopy;
            }).ToList();
            copy.Properties = new Dictionary<string, PropertyObject>(item.Properties);
            copy.JournalTransaction = new List<IJournalTransaction>();
            return copy;
        }

        protected override void Negate(PayBillEvent item)
        {
            item.Lines.ForEach(line => line.Amount.Value = -line.Amount.Value);
        }
    }
}

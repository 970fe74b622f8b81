// Stand-in for the accounting engine's invoice payment service and its container service.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;

namespace VALNEVIK.Huxley.Services.Accounting
{
    /// <summary>
    /// A payment lowers the balance due of each invoice it pays, and a discount given with it lowers it further.
    /// </summary>
    [RegisterProfiledType(typeof(IReceivePaymentEventService))]
    [RegisterProfiledType(typeof(IReceivePaymentContainerService))]
    public class ReceivePaymentEventService : EventServiceBase<ReceivePaymentEvent>, IReceivePaymentEventService, IReceivePaymentContainerService
    {
        public ReceivePaymentEventService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override BusinessEventOfType EventOfType => BusinessEventOfType.ReceivePayment;
        protected override BusinessEventType HeaderType => BusinessEventType.Other;
        protected override SourceJournalType JournalType => SourceJournalType.CashReceiptsJournal;
        protected override bool BankIsCredit => false;

        public ReceivePaymentEvent GetNewItem()
        {
            return new ReceivePaymentEvent();
        }

        public void ProcessContainerRecPayment(IReceivePaymentContainer container, out ReceivePaymentResult result)
        {
            var receivePaymentContainer = (BankFeedReceivePaymentContainer)container;
            var payment = InsertItem(receivePaymentContainer.ReceivePayment);
            foreach (var saleDiscount in receivePaymentContainer.SaleDiscount)
            {
                var discount = (SaleEvent)saleDiscount.Key;
                Database.Save(new BusinessEventEntity
                {
                    EventOfType = BusinessEventOfType.CustomerInvoice,
                    Status = BusinessEventStatus.Completed,
                    EventId = Ledger.NextEventId(Database, BusinessEventOfType.CustomerInvoice),
                    CardId = discount.CardId,
                    DateOccurred = discount.DateOccurred,
                    Memo = discount.Memo,
                    TotalAmount = -discount.Discount
                });
                Ledger.Settle(Database, saleDiscount.Value.Key, discount.Discount);
            }

            result = new ReceivePaymentResult { SavedReceivePaymentId = payment.Id, SavedReceivePaymentEventId = payment.EventId };
        }

        protected override int? BankAccountId(ReceivePaymentEvent item)
        {
            return item.AccountId;
        }

        protected override int? CardId(ReceivePaymentEvent item)
        {
            return item.CardId;
        }

        protected override IList<Tuple<int?, decimal>> Allocations(ReceivePaymentEvent item)
        {
            return item.Lines.Select(line => Tuple.Create(line.AccountId, line.Amount.GetValueOrDefault())).ToList();
        }

        protected override void Settle(ReceivePaymentEvent item, int sign)
        {
            item.Lines.ForEach(line => Ledger.Settle(Database, line.SaleEventId, sign * line.Amount.GetValueOrDefault()));
        }

        protected override List<int> SettledEventIds(ReceivePaymentEvent item)
        {
            return item.Lines.Where(line => line.SaleEventId.HasValue).Select(line => line.SaleEventId.Value).Distinct().ToList();
        }

        protected override ReceivePaymentEvent Copy(ReceivePaymentEvent item)
        {
            var copy = Ledger.Clone(item);
            copy.Lines = item.Lines.Select(Ledger.Clone).ToList();
            copy.Properties = new Dictionary<string, PropertyObject>(item.Properties);
            return copy;
        }

        protected override void Negate(ReceivePaymentEvent item)
        {
            item.Lines.ForEach(line => line.Amount = -line.Amount);
        }
    }
}

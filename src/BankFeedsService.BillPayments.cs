/*
 * Turns a bank transaction payment request into a pay-bill container. Each payment line becomes an
 * event line against a purchase when SourceEventId is positive, otherwise an order line against a
 * purchase order. Bill and order discounts are merged into one list keyed by source id.
 * InitPurchaseDiscountLookup is called before any line reads the shared
 * _purchaseDiscountLookupBillLines and _purchaseDiscountLookupOrderLines dictionaries.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    [RegisterProfiledType(typeof(IBankFeedsService))]
    [EndpointContract(typeof(IBankFeedsService))]
    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        private IPayBillContainer BuildBillPaymentContainer(BankTransactionPaymentRequest request)
        {
            // Runs first because the line mapping and both discount builders below index into the
            // purchase discount lookups.
            InitPurchaseDiscountLookup(request);

            var payBill = PayBillEventService.GetNewItem();
            payBill.AccountId = request.AccountId;
            payBill.CardId = request.CardId;
            payBill.DateOccurred = request.DateOccurred.GetValueOrDefault();
            payBill.Memo = request.Memo;
            payBill.DeliveryIntention = DeliveryIntention.Print;
            // Cleared so the lines come only from the request, whatever GetNewItem put there.
            payBill.Lines.Clear();
            payBill.Lines.AddRange(request.PaymentLines.Select((line) =>
            {
                // A null SourceEventId makes this comparison false, so lines with no positive
                // event id fall through to order lines.
                if (line.SourceEventId > 0)
                {
                    var paybillEventLine = PayBillEventService.GetNewEventLine();
                    paybillEventLine.PurchaseEventId = line.SourceEventId ?? 0;
                    paybillEventLine.Amount.Value = line.Amount ?? 0M;
                    // The null-conditional leaves AccountId null when no PurchasesBank default
                    // account is set.
                    paybillEventLine.AccountId = DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.PurchasesBank)?.AccountId;
                    // The purchase id must be a key in the bill lookup or the indexer throws; the
                    // null-conditional only covers a null summary.
                    paybillEventLine.Description = _purchaseDiscountLookupBillLines[paybillEventLine.PurchaseEventId]?.EventId;
                    return paybillEventLine;
                }
                var paybillOrderLine = PayBillEventService.GetNewOrderLine();
                paybillOrderLine.PurchaseOrderId = line.SourceOrderId ?? 0;
                paybillOrderLine.Amount.Value = line.Amount ?? 0M;
                paybillOrderLine.AccountId = DefaultAccountSettingsService.GetDefaultAccount(DefaultAccountSettingType.PrepaidExpense).AccountId;
                paybillOrderLine.Description = _purchaseDiscountLookupOrderLines[paybillOrderLine.PurchaseOrderId]?.EventId;
                return paybillOrderLine;
            }
                ));

            payBill.Properties[EventPropertyKeys.CreatedByScreen] =
                new PropertyObject(CommandCenterWindowId);

           var payBillContainer  = PayBillContainerService.GetNewPayBillContainerObject(null, request.AccountId).ObjectContainer;
            var discountListBillLines = GetDiscountListBillLines(request, _purchaseDiscountLookupBillLines);
            var discountListOrderLines = GetDiscountListOrderLines(request, _purchaseDiscountLookupOrderLines);
            // Bill entries come before order entries, so when both share an id the bill entry
            // wins: bill 7 with 5 and order 7 with 3 give {7: (5, Bill)}.
            var discountListCombined = discountListBillLines.Concat(discountListOrderLines).GroupBy(d => d.Key).ToDictionary(d => d.Key, d => d.First().Value);
            payBillContainer.DiscountList = discountListCombined;
            payBillContainer.PayBill = payBill;
            payBillContainer.DateOccured = request.DateOccurred.GetValueOrDefault();
            payBillContainer.IsTaxInclusiveOnScreen = new KeyValuePair<string, PropertyObject>(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));
            payBillContainer.DiscountCreatedByScreen = new KeyValuePair<string, PropertyObject>(EventPropertyKeys.CreatedByScreen, new PropertyObject(SettleReturnsAndDebitsWindowId));
            payBillContainer.TransactionsAutoIncrement = TransactionsAutoIncrement;
            var card = CardService.GetItemById(payBill.CardId ?? 0);
            // A missing card gives an empty name; an individual shows Name2, a space, then Name;
            // otherwise CompanyName is used.
            var cardName = card == null ? string.Empty : card.IsIndividual ? $"{card.Name2} {card.Name}" : card.CompanyName;
            payBillContainer.CardName = cardName;
            return payBillContainer;
        }

        /// <summary>
        /// Groups order lines by SourceOrderId and sums their amounts and discounts. It keeps a
        /// group only if the discount sum is positive and IsDiscountRequired accepts it against
        /// that order's BalanceDue. For example, order 12 with discounts 2 and 3 maps to (5,
        /// PrepaymentOrder) if accepted. Every kept order id must be a key in the lookup.
        /// </summary>
        private Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> GetDiscountListOrderLines(BankTransactionPaymentRequest request,
            IDictionary<int, IPurchaseDiscountSummary> purchaseDiscountLookupOrderLines)
        {
            return request.PaymentLines.Where(line => (line.SourceOrderId ?? 0) > 0)
                .GroupBy((line) => line.SourceOrderId ?? 0)
                .Where(lines => lines.Sum(line => line.DiscountAmount ?? 0M) > decimal.Zero)
                .Where(lines => IsDiscountRequired(lines.Sum(line => line.Amount ?? 0M), lines.Sum(line => line.DiscountAmount ?? 0M), purchaseDiscountLookupOrderLines[lines.Key].BalanceDue))
                .ToDictionary(lines => lines.Key, lines => new KeyValuePair<decimal, PurchaseRegisterType>(lines.Sum(line => line.DiscountAmount ?? 0M), PurchaseRegisterType.PrepaymentOrder));
        }

        /// <summary>
        /// Works like the order version but groups by SourceEventId and tags entries as Bill. Lines
        /// with a null or non-positive event id are left out.
        /// </summary>
        private Dictionary<int, KeyValuePair<decimal, PurchaseRegisterType>> GetDiscountListBillLines(BankTransactionPaymentRequest request,
            IDictionary<int, IPurchaseDiscountSummary> purchaseDiscountLookupBillLines)
        {
            return request.PaymentLines.Where(line => (line.SourceEventId ?? 0) > 0)
                .GroupBy((line) => line.SourceEventId ?? 0)
                .Where(lines => lines.Sum(line => line.DiscountAmount ?? 0M) > decimal.Zero)
                .Where(lines => IsDiscountRequired(lines.Sum(line => line.Amount ?? 0M), lines.Sum(line => line.DiscountAmount ?? 0M), purchaseDiscountLookupBillLines[lines.Key].BalanceDue))
                .ToDictionary(lines => lines.Key, lines => new KeyValuePair<decimal, PurchaseRegisterType>(lines.Sum(line => line.DiscountAmount ?? 0M), PurchaseRegisterType.Bill));
        }
    }
}

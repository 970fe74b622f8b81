/*
 * Turns approved bank feed transactions into invoice receipts or bill payments.
 * PaymentAllocationProcess builds one payment request per payment transaction and sends it to
 * CreateInvoicePayment for ReceivePayment events or to CreateBillPayment for any other type. Each
 * of these builds a container and passes it to the matching container service, then returns a
 * journal line that links the saved event back to the bank feed transaction. Invoice receipts also
 * work out settlement discounts: a discount summary is fetched for each referenced sale, and a
 * discount event is built only where IsDiscountRequired finds that the payment plus the discount
 * clears the balance. Sale events are cached in _saleEventsLookup so repeated lookups reuse them.
 * IsInvalidAdjustments is a separate check on approval requests.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds;
using VALNEVIK.Huxley.Services.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.General;
using VALNEVIK.Huxley.ValidationFramework;
using Attribute = System.Attribute;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public partial class BankFeedsService : Service, ISAPIBankFeedsService, IBankFeedsService
    {
        /// <summary>
        /// Returns true when some adjustment with at least one line has a business event type other
        /// than AdjustBill or AdjustInvoice.
        /// </summary>
        private bool IsInvalidAdjustments(IBankTransactionApprovalRequest request)
        {
            var validAdjustmentBusinessEventTypes = new[]
            {
                BusinessEventOfType.AdjustBill,
                BusinessEventOfType.AdjustInvoice
            };

            // A null or empty Adjustments list, and any adjustment whose Lines are null or empty,
            // never makes the request invalid.
            var hasInvalidAdjustment = request.Adjustments != null
                                       && request.Adjustments.Any()
                                       && request.Adjustments.Any(x =>
                                           x.Lines != null
                                           && x.Lines.Any()
                                           && !validAdjustmentBusinessEventTypes
                                               .Any(type => x.BusinessEventType == type));

            return hasInvalidAdjustment;
        }

        /// <summary>
        /// Returns one journal line for each payment transaction, in the same order, each stamped
        /// with the bank feed transaction id and its matching type.
        /// </summary>
        private IEnumerable<IBankFeedApproveJournalLine> PaymentAllocationProcess(int bankFeedTransactionId,
            int? bankAccountId, IPaymentInfo paymentInfo)
        {
            var allocatedPayments = new List<IBankFeedApproveJournalLine>();
            string bankTransactionTextField = null;

            // The bank transaction's TextField is needed only as the memo for payments without an
            // EventId, so it is loaded once and only when at least one such payment exists. It
            // stays null if the transaction is not found.
            if (paymentInfo.PaymentTransactions.Any(p => string.IsNullOrEmpty(p.EventId)))
            {
                // The adapter context is disposed when this block ends, before any payments are
                // created.
                using var adapterContext =
                    _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection);
                var bankTransaction = BankFeedsRepository
                    .GetBankFeedTransactions(adapterContext, new[] { bankFeedTransactionId })
                    .FirstOrDefault();

                bankTransactionTextField = bankTransaction?.TextField;
            }

            paymentInfo.PaymentTransactions.ForEach((payment) =>
            {
                // Each request carries exactly one line, and that line's SourceEventId is the
                // payment's own Id, meaning the sale or purchase being settled.
                var paymentModel =
                    new BankFeedsResultModel.BankTransactionPaymentRequest
                    {
                        AccountId = bankAccountId,
                        DateOccurred = paymentInfo.DateOccurred ?? default,
                        BusinessEventType = paymentInfo.BusinessEventType,
                        CardId = payment.CardId,
                        BankFeedTransactionId = bankFeedTransactionId,
                        EventId = payment.EventId,
                        PaymentLines = new[]
                        {
                            new BankFeedsResultModel.BankTransactionPaymentRequestLine
                            {
                                SourceEventId = payment.Id,
                                Amount = payment.Amount,
                                DiscountAmount = payment.DiscountAmount
                            }
                        }
                    };

                // Only ReceivePayment takes the invoice path; every other business event type is
                // treated as a bill payment.
                var processedEvent = paymentInfo.BusinessEventType == BusinessEventOfType.ReceivePayment
                    ? CreateInvoicePayment(paymentModel, bankTransactionTextField)
                    : CreateBillPayment(paymentModel, bankTransactionTextField);

                processedEvent.BankFeedTransactionId = bankFeedTransactionId;
                // A null MatchingType becomes the default value of its type.
                processedEvent.MatchingType = payment.MatchingType.GetValueOrDefault();

                allocatedPayments.Add(processedEvent);
            });

            return allocatedPayments;
        }

        private BankFeedApproveJournalLine CreateInvoicePayment(
            BankFeedsResultModel.BankTransactionPaymentRequest request, string bankTransactionTextField)
        {
            // With EventId "INV-7" the memo is "Payment for INV-7"; without an EventId it falls
            // back to the bank transaction text, which may be null.
            request.Memo = string.IsNullOrEmpty(request.EventId) ? bankTransactionTextField : ("Payment for " + request.EventId);
            var receivePaymentContainer = BuildInvoicePaymentContainer(request);
            return ProcessInvoicePaymentContainer(receivePaymentContainer);
        }

        private BankFeedApproveJournalLine ProcessInvoicePaymentContainer(
            IReceivePaymentContainer container)
        {
            // The service reports its outcome through the out result; a missing
            // SavedReceivePaymentId is turned into a HuxleyDataNotFoundException.
            ReceivePaymentContainerService.ProcessContainerRecPayment(container, out var receivePaymentResult);
            if (receivePaymentResult.SavedReceivePaymentId != null)
            {
                return new BankFeedApproveJournalLine
                {
                    BusinessEventId = receivePaymentResult.SavedReceivePaymentId.Value,
                    EventId = receivePaymentResult.SavedReceivePaymentEventId
                };
            }

            throw new HuxleyDataNotFoundException("Unable create ReceivePayment");
        }

        private BankFeedApproveJournalLine CreateBillPayment(
            BankFeedsResultModel.BankTransactionPaymentRequest request, string bankTransactionTextField)
        {
            request.Memo = string.IsNullOrEmpty(request.EventId) ? bankTransactionTextField : ("Payment for " + request.EventId);
            var payBillContainer = BuildBillPaymentContainer(request);
            PayBillContainerService.ProcessContainerPayBill(payBillContainer, out var payBillResult);

            // JournalLineId is the Id of the first credit line in the first journal transaction,
            // or null when either is missing. The cast requires the saved PayBill to be a
            // PayBillEvent.
            var bankFeedApproveJournalLine = new BankFeedApproveJournalLine
            {
                JournalLineId =
                    ((PayBillEvent)payBillResult.PayBill).JournalTransaction.FirstOrDefault()
                        ?.JournalLines.FirstOrDefault(line => line.IsCredit)?.Id,
                BusinessEventId = payBillResult.PayBill.Id,
                EventId = payBillResult.PayBill.EventId
            };

            return bankFeedApproveJournalLine;
        }

        private IReceivePaymentContainer BuildInvoicePaymentContainer(
            BankFeedsResultModel.BankTransactionPaymentRequest request)
        {
            // Falls back to a fresh ReceivePaymentEvent when the service supplies no template.
            var receivePayment = ReceivePaymentEventService.GetNewItem() ??
                                new ReceivePaymentEvent();

            receivePayment.AccountId = request.AccountId;
            receivePayment.CardId = request.CardId;
            receivePayment.DateOccurred = request.DateOccurred ?? DateTime.Now;
            receivePayment.Memo = request.Memo;
            // Clears any lines on the template so the receipt holds only the lines built below
            // from the request.
            receivePayment.Lines.Clear();
            receivePayment.Properties[EventPropertyKeys.CreatedByScreen] =
                new PropertyObject(CommandCenterWindowId);

            // A null CardId looks up card id 0.
            var card = CardService.GetItemById(receivePayment.CardId ?? default);
            // Individuals are named "Name2 Name" and companies by CompanyName; an unknown card
            // gives an empty name, which then also prefixes the discount memos.
            var cardName = (card == null) ? string.Empty : (card.IsIndividual ? card.Name2 + " " + card.Name : card.CompanyName);

            // SaleDiscount is computed before the lines are added, and building it throws when
            // none of the paid sales has a discount summary.
            var receivePaymentContainer = new BankFeedReceivePaymentContainer
            {
                ReceivePayment = receivePayment,
                CardName = cardName,
                SettleMemoText = "{0}: Credit from {1}",
                BUSINESSEVENTPROPERTY_CREATEDBYSCREEN = EventPropertyKeys.CreatedByScreen,
                SaleDiscount = GetInvoicePaymentDiscountLines(request.DateOccurred ?? default, cardName, request.PaymentLines, request.PaymentLines.Select(line => line.SourceEventId ?? default))
            };

            // Every receipt line posts to the default Accounts Receivable account, looked up once
            // per line.
            receivePaymentContainer.ReceivePayment.Lines
                .AddRange(request.PaymentLines.Select(line => new ReceivePaymentToSaleEventLine()
                {
                    AccountId = DefaultAccountSettingsService.GetDefaultAccount(
                        DefaultAccountSettingType.AccountsReceivable).AccountId,
                    Amount = line.Amount,
                    SaleEventId = line.SourceEventId,
                    Date = request.DateOccurred
                }));

            return receivePaymentContainer;
        }

        /// <summary>
        /// Maps each new discount sale event to a pair of the original sale id and false. The
        /// result is empty when no paid sale needs a discount.
        /// </summary>
        private Dictionary<ISaleEvent, KeyValuePair<int, bool>> GetInvoicePaymentDiscountLines(DateTime dateOccurred, string cardName, BankFeedsResultModel.BankTransactionPaymentRequestLine[] invoicePaymentCreateLines, IEnumerable<int> saleEventIds)
        {
            var discountLookups = new Dictionary<int, ISaleDiscountSummary>();
            // Summaries are keyed by their own Id, so a sale paid by several lines is stored once.
            foreach (var eventId in saleEventIds)
            {
                var saleDiscount = PresentationSalesService.GetSaleEventDiscountById(eventId);
                if (saleDiscount != null && !discountLookups.ContainsKey(saleDiscount.Id))
                {
                    discountLookups.Add(saleDiscount.Id, saleDiscount);
                }
            }

            // This check runs before any discount amount is looked at, so a receipt with no
            // discounts still fails when none of its sales has a summary.
            if (discountLookups.Keys.IsEmpty())
            {
                throw new HuxleyValidationException(new List<IValidationResult>
                {
                    new ValidationResult() {PropertyName = "Id", Severity = Severity.Error, Code = ValidationCodes.NotNone}
                }, "Unable to find discounts");
            }

            // Lines with a positive discount are grouped by sale and their amounts and discounts
            // summed before the test. The summary indexer throws KeyNotFoundException when a
            // group's sale id is not among the summary ids.
            var discountRequiredInvoices = invoicePaymentCreateLines
                .Where(i => i.DiscountAmount != null && i.DiscountAmount > 0).GroupBy(line => line.SourceEventId ?? default)
                .Where(lines => IsDiscountRequired(lines.Sum(line => line.Amount ?? default), lines.Sum(line => line.DiscountAmount ?? default), discountLookups[lines.Key].BalanceDue))
                .ToList();

            if (discountRequiredInvoices.IsEmpty())
            {
                return new Dictionary<ISaleEvent, KeyValuePair<int, bool>>();
            }

            return discountRequiredInvoices.Select(linesGroupedBySaleEvent => BuildInvoicePaymentDiscountLine(linesGroupedBySaleEvent, cardName, dateOccurred)).ToDictionary(discountLine => discountLine.Key, discountLine => discountLine.Value);
        }

        private KeyValuePair<ISaleEvent, KeyValuePair<int, bool>> BuildInvoicePaymentDiscountLine(
            IGrouping<int, BankFeedsResultModel.BankTransactionPaymentRequestLine> linesGroupedBySaleEvent, string cardName, DateTime dateOccurred)
        {
            // Sum skips null discounts. The total is nullable and becomes zero at the call below
            // if it is null.
            var totalDiscountAmount = linesGroupedBySaleEvent.Sum(l => l.DiscountAmount);

            // Reads the sale through the shared cache so repeated sales are fetched only once.
            var saleEvent = GetOrFetchSaleEvent(linesGroupedBySaleEvent.Key);

            var saleEventDiscount =
                SaleEventService.GetNewDiscount(saleEvent, totalDiscountAmount ?? default);
            // With card name "Acme" and sale "INV-7" the memo reads "Acme: Discounts on INV-7".
            saleEventDiscount.Memo = cardName + ": Discounts on " + saleEvent.EventId;
            saleEventDiscount.DateOccurred = dateOccurred;
            // Properties.Add throws if the new discount already has either key.
            saleEventDiscount.Properties.Add(EventPropertyKeys.CreatedByScreen,
                new PropertyObject(EnterSalesWindowId));
            saleEventDiscount.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen,
                new PropertyObject(true));

            return new KeyValuePair<ISaleEvent, KeyValuePair<int, bool>>(saleEventDiscount,
                new KeyValuePair<int, bool>(saleEvent.Id, false));
        }


        private ISaleEvent GetOrFetchSaleEvent(int lineSaleEventId)

        {
            // Hits are returned without a service call, so a cached sale reflects the state it had
            // when it was first fetched.
            if (_saleEventsLookup.TryGetValue(lineSaleEventId, out var saleEvent))
            {
                return saleEvent;
            }

            var itemById = SaleEventService.GetItemById(lineSaleEventId);
            // A null result is cached too, and TryAdd leaves any entry that is already present.
            _saleEventsLookup.TryAdd(lineSaleEventId, itemById);
            return itemById;
        }

        /// <summary>
        /// With balance 100 and discount 5 the remaining balance is 95. A payment of 95 or more
        /// needs the discount, 90 does not, a discount of 120 always does, and a zero discount
        /// never does.
        /// </summary>
        private bool IsDiscountRequired(decimal inputAmount,  decimal inputDiscountAmount, decimal balanceDue)
        {
            var balanceDueAfterDiscount = balanceDue - inputDiscountAmount;
            if (inputDiscountAmount == 0.0m)
            {
                return false;
            }

            if (balanceDueAfterDiscount <= 0.0m)
            {
                return true;
            }

            return inputAmount - balanceDueAfterDiscount >= 0.0m;
        }
    }
}

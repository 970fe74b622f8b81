/*
 * Turns a bank feed adjustment into a new spend money or receive money event and reports the
 * created event, and also merges payment allocation results into approval line lists. Each create
 * method copies the adjustment into a patch, takes a new event from the cash payment or cash
 * receipt service, then chains Try steps: set defaults, map the patch onto the event, calculate
 * tax, process, and build the response. Each step reads the previous step's Success value.
 * ProcessPaymentInfo and IsInvalidPaymentInfo use the same test for payment info that has no
 * transactions, so a request that one treats as valid is one the other skips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.VersionIndependent.Utilities;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    using VALNEVIK.Huxley.API.Core;
    using Unit = VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel.Unit;

    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        /// <summary>
        /// Spend money path. DateOccurred.Value and TaxCodeId.Value need those values set, so a
        /// missing date or line tax code throws InvalidOperationException while the patch is built,
        /// before any event is created. The last step passes whether the line amounts sum below
        /// zero; for example, lines of -50 and 20 sum to -30, so it passes true.
        /// </summary>
        private BusinessResult<IList<AdjustmentResponse>> CreateSpendMoneyToAllocateCashPaymentAdjustment(IAdjustment feedRequestAdjustment, int bankFeedTransactionId,
           BusinessEventOfType businessEventType, string bankTransactionNote, IDictionary<int, ITaxCode> taxCodes)
        {
            // Amounts are treated as tax inclusive, the payment is marked not reportable, and each
            // call gets a fresh Uid.
            var newSpendMoney = new SpendMoneyPatch
            {
                Memo = bankTransactionNote,
                AccountId = feedRequestAdjustment.AccountId,
                DateOccurred = feedRequestAdjustment.DateOccurred.Value,
                IsReportable = false,
                IsTaxInclusive = true,
                Uid = Guid.NewGuid(),
                Lines = feedRequestAdjustment.Lines.Select(
                    a => new SpendMoneyLinePatch
                    {
                        AccountId = a.AccountId,
                        Amount = a.Amount,
                        TaxCodeId = a.TaxCodeId.Value,
                        UnitCount = a.UnitCount,
                        Description = a.Description,
                        JobId = a.JobId
                    }).ToArray()
            };

            // Tax is calculated after the patch is mapped onto the event, using the caller's tax
            // code dictionary. Processing then yields the BusinessEventResult whose UpdatedId and
            // EventId go into the response.
            return BusinessResult.Success((CashPaymentEvent)CashPaymentService.GetNewItem()).Try(cpe => SetDefaultsToSpendMoney(cpe.Success))
                .Try(cpe => MapPatchToSpendMoney(newSpendMoney, cpe.Success))
                .Try(cpe => CalculateSpendMoneyTax(newSpendMoney, cpe.Success, taxCodes))
                .Try(cpe => ProcessSpendMoney(cpe.Success))
                .Try(
                (BusinessResult<BusinessEventResult> cpe) =>
                    BuildSpendMoneyAdjustResponse(cpe.Success, businessEventType, feedRequestAdjustment.Lines.Sum(a => a.Amount) < 0, bankFeedTransactionId));
        }

        /// <summary>
        /// Returns a list with exactly one response. A journal line is looked up only for negative
        /// adjustments: the method takes the event's first transaction, then its first debit line
        /// when businessEventType is SpendMoney, or its first credit line otherwise. If no line
        /// matches, JournalLineId stays null. First() throws if the event has no transactions. A
        /// null UpdatedId becomes 0 for the lookup.
        /// </summary>
        private BusinessResult<IList<AdjustmentResponse>> BuildSpendMoneyAdjustResponse(BusinessEventResult created,
            BusinessEventOfType businessEventType, bool isNegativeAmount, int bankFeedTransactionId)
        {
            IJournalLine journalLine = null;

            if (isNegativeAmount)
            {
                journalLine =
                    this.JournalService.GetTransactionsByEvent(created.UpdatedId.GetValueOrDefault()).First().JournalLines
                        .FirstOrDefault(a => businessEventType == BusinessEventOfType.SpendMoney ? !a.IsCredit : a.IsCredit);
            }

            var response = new List<AdjustmentResponse>
            {
                new AdjustmentResponse
                {
                    // The reported type is fixed as SpendMoney; the businessEventType argument
                    // only chooses the debit or credit side above.
                    BankFeedTransactionId = bankFeedTransactionId,
                    JournalLineId = journalLine?.Id,
                    BusinessEventOfType = BusinessEventOfType.SpendMoney,
                    BusinessEventId = created.UpdatedId,
                    EventId = created.EventId,
                    BankFeedRuleId = null
                }
            };

            return BusinessResult.Success<IList<AdjustmentResponse>>(response);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any ICashPaymentEvent that is not a
        /// CashPaymentEvent. The method sets the delivery intention, turns off grouping with
        /// electronic payments, and records CommandCenterWindowId as the creating screen.
        /// </summary>
        private BusinessResult<CashPaymentEvent> SetDefaultsToSpendMoney(ICashPaymentEvent cashPaymentEvent)
        {
            var cashPayment = ((CashPaymentEvent) cashPaymentEvent);
            cashPayment.DeliveryIntention = 1;
            cashPayment.Properties[GroupWithElectronicPaymentsPropertyKey] = new PropertyObject(false);
            cashPayment.Properties[EventPropertyKeys.CreatedByScreen] = new PropertyObject(CommandCenterWindowId);
            return BusinessResult.Success(cashPayment);
        }

        /// <summary>
        /// Receive money path, following the same chain as spend money. DateOccurred and each
        /// line's TaxCodeId are passed through without .Value, so null values reach the patch
        /// instead of throwing here. Unlike the spend money patch, no Uid or IsReportable is set.
        /// </summary>
        private BusinessResult<IList<AdjustmentResponse>> CreateReceiveMoneyToAllocateCashReceiptAdjustment(
            IAdjustment feedRequestAdjustment,
            int bankFeedTransactionId,
            BusinessEventOfType businessEventType,
            string bankTransactionNote, IDictionary<int, ITaxCode> taxCodes)
        {
            var newReceiveMoney = new ReceiveMoneyPatch
            {
                Memo = bankTransactionNote,
                AccountId = feedRequestAdjustment.AccountId,
                DateOccurred = feedRequestAdjustment.DateOccurred,
                IsTaxInclusive = true,
                Lines = feedRequestAdjustment.Lines.Select(
                    a => new ReceiveMoneyLinePatch
                    {
                        AccountId = a.AccountId,
                        Amount = a.Amount,
                        TaxCodeId = a.TaxCodeId,
                        UnitCount = a.UnitCount,
                        Description = a.Description,
                        JobId = a.JobId
                    }).ToArray()
            };

            return BusinessResult.Success((CashReceiptEvent)CashReceiptService.GetNewItem()).Try(cre => SetDefaultsToReceiveMoney(cre.Success))
                .Try(cre => MapPatchToReceiveMoney(newReceiveMoney, cre.Success))
                .Try(cre => CalculateReceiveMoneyTax(newReceiveMoney, cre.Success, taxCodes))
                .Try(cre => ProcessReceiveMoney(cre.Success))
                .Try(
                (BusinessResult<BusinessEventResult> cre) =>
                    BuildReceiveMoneyAdjustResponse(cre.Success, businessEventType, feedRequestAdjustment.Lines.Sum(a => a.Amount) < 0, bankFeedTransactionId));
        }

        /// <summary>
        /// Uses the same negative-only journal line lookup as the spend money builder, including
        /// the SpendMoney test on businessEventType, but always reports the event as ReceiveMoney.
        /// </summary>
        private BusinessResult<IList<AdjustmentResponse>> BuildReceiveMoneyAdjustResponse(BusinessEventResult created,
            BusinessEventOfType businessEventType, bool isNegativeAmount, int bankFeedTransactionId)
        {
            IJournalLine journalLine = null;

            if (isNegativeAmount)
            {
                journalLine =
                    this.JournalService.GetTransactionsByEvent(created.UpdatedId.GetValueOrDefault()).First().JournalLines
                        .FirstOrDefault(a => businessEventType == BusinessEventOfType.SpendMoney ? !a.IsCredit : a.IsCredit);
            }

            var response = new List<AdjustmentResponse>
            {
                new AdjustmentResponse
                {
                    BankFeedTransactionId = bankFeedTransactionId,
                    JournalLineId = journalLine?.Id,
                    BusinessEventOfType = BusinessEventOfType.ReceiveMoney,
                    BusinessEventId = created.UpdatedId,
                    EventId = created.EventId,
                    BankFeedRuleId = null
                }
            };

            return BusinessResult.Success<IList<AdjustmentResponse>>(response);
        }

        /// <summary>
        /// Receipts get only the creating screen property; no delivery intention or electronic
        /// payment grouping is set.
        /// </summary>
        private BusinessResult<CashReceiptEvent> SetDefaultsToReceiveMoney(ICashReceiptEvent cashReceiptEvent)
        {
            var cashReceipt = ((CashReceiptEvent) cashReceiptEvent);
            cashReceipt.Properties[EventPropertyKeys.CreatedByScreen] = new PropertyObject(CommandCenterWindowId);
            return BusinessResult.Success(cashReceipt);
        }

        /// <summary>
        /// Adds entries to both caller-owned lists and returns an empty success. When there is no
        /// payment info or no payment transactions, neither list changes.
        /// </summary>
        private BusinessResult<Unit> ProcessPaymentInfo(IBankTransactionApprovalRequest request,
            IList<IBankTransactionApprovalLine> journalLines,
            IList<IBankFeedApproveJournalLine> toBeApprovedJournalLines)
        {
            if (request.PaymentInfo == null || request.PaymentInfo.PaymentTransactions == null || !request.PaymentInfo.PaymentTransactions.Any())
            {
                return BusinessResult.Success();
            }

            // process transactions
            var bankFeedApproveJournalLines = this.PaymentAllocationProcess(
                request.BankFeedTransactionId,
                request.BankFeedAccountId, request.PaymentInfo).ToList();
            // The allocation results are materialised once with ToList, so the raw lines added
            // here and the approval lines built below come from the same set of results.
            toBeApprovedJournalLines.AddRange(bankFeedApproveJournalLines);

            // Each approval line takes its event type from the request's payment info, and its
            // transaction and event ids from the matching allocation result. The Select is lazy
            // and runs when the lines are added to the list.
            var filteredJournalLines = bankFeedApproveJournalLines.Select(
                a =>
                    new BankTransactionApprovalLine
                    {
                        BusinessEventType = request.PaymentInfo.BusinessEventType,
                        BankFeedTransactionId = a.BankFeedTransactionId,
                        BusinessEventId = a.BusinessEventId,
                        EventId = a.EventId
                    });

            journalLines.AddRange(filteredJournalLines);

            return BusinessResult.Success();
        }

        /// <summary>
        /// Returns true only when payment info has at least one transaction and its event type is
        /// neither PaySalesPrepayment nor PayPurchasePrepayment. Missing or empty payment info
        /// returns false, so it counts as valid.
        /// </summary>
        private bool IsInvalidPaymentInfo(IBankTransactionApprovalRequest request)
        {
            var validPaymentEvents = new[]
            {
                BusinessEventOfType.PaySalesPrepayment,
                BusinessEventOfType.PayPurchasePrepayment
            };

            return request.PaymentInfo != null
                   && request.PaymentInfo.PaymentTransactions != null
                   && request.PaymentInfo.PaymentTransactions.Any()
                   && !validPaymentEvents.Any(type => request.PaymentInfo.BusinessEventType == type);
        }
    }
}

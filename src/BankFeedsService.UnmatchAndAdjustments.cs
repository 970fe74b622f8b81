/*
 * Undoes bank feed matches and gathers the lines needed to approve a bank feed transaction.
 * Unmatching loads the transaction's matched journal lines and deletes business events that were
 * created by matching and are not among the approval items. It then unapproves those lines.
 * ProcessBankTransactionLines and ProcessAdjustments both append to two caller-owned lists:
 * approval lines and lines to be approved. ProcessAdjustments first creates adjustment events
 * through CreateAdjustmentEvents, which loads the transaction once and sends each adjustment to a
 * spend-money or receive-money path.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    /// <summary>
    /// This class processes all requests relating to BankFeeds.
    /// </summary>
    public partial class BankFeedsService
    {
        private void UnmatchApprovedTransaction(int bankFeedTransactionId, IEnumerable<IBankFeedApproveJournalLine> approvalItems)
        {
            // If no journal lines are matched to this transaction, there is nothing to delete or
            // unapprove, so the method returns early.
            var linesToBeUnmatched = GetBankFeedJournalLineByBankFeedTransactionIds(new[] { bankFeedTransactionId }).ToList();
            if (!linesToBeUnmatched.Any())
            {
                return;
            }

            var approvalBusinessEventIds = approvalItems.Select(x => x.BusinessEventId).ToList();

            // Keeps only lines whose business event is not in the approval items, then groups them
            // by event id, using 0 when the parent has none. Each id maps to the matching type of
            // its first line. For example, lines on events 7, 7 and 9 with approval items for
            // event 9 give {7: type of the first line on 7}.
            var autocreatedBusinessEventLines = linesToBeUnmatched.Where(line => !approvalBusinessEventIds.Contains(line.JournalLine.JournalParent.BusinessEventId ?? 0))
                .GroupBy(line => line.JournalLine.JournalParent.BusinessEventId ?? 0, line => line.MatchingType)
                .ToDictionary(g => g.Key, g => g.FirstOrDefault());

            // Auto-created events are deleted first. The lines are then read again by journal line
            // id before they are unapproved, rather than reusing linesToBeUnmatched.
            DeleteAutoCreatedEvents(autocreatedBusinessEventLines);
            var linesToBeUnapproved = GetBankFeedJournalLineByJournalLineIds(linesToBeUnmatched.Select(a => a.JournalLineId).ToArray());
            UnapproveTransaction(linesToBeUnapproved);
        }

        /// <summary>
        /// The keys are business event ids and the values are matching types, as built by
        /// UnmatchApprovedTransaction. An empty dictionary returns without reading the repository.
        /// </summary>
        private void DeleteAutoCreatedEvents(IDictionary<int, int> matchingTypeByBusinessEventId)
        {
            var autocreatedBusinessEventIds = matchingTypeByBusinessEventId.Keys.ToArray();
            if(!autocreatedBusinessEventIds.Any())
            {
                return;
            }

            Dictionary<int, ISAPIBusinessEvent> events;
            using (var unitOfWork = CompanyFile.GetNewUnitOfWork(true))
            {
                // The events are read into a dictionary by id inside a short-lived unit of work.
                // The deletions below run after it is disposed.
                events = BusinessEventRepository.GetBusinessEventsByIds(unitOfWork, autocreatedBusinessEventIds).ToDictionary(x => x.Id, x => x);
            }

            // Only lines whose matching type is CreateBusinessEvent are deleted, and only when
            // their event still exists; lines with any other matching type, or with no event
            // (key 0), keep what they have.
            foreach (var item in matchingTypeByBusinessEventId.Where(x => x.Value == (int)BankFeedMatchingType.CreateBusinessEvent && events.ContainsKey(x.Key))
                .Select(x => new { BusinessEventId = x.Key, BusinessEvent = events[x.Key] })
                .GroupBy(x => x.BusinessEvent.BusinessEventType, x => x.BusinessEventId))
            {
                var businessEventType = item.Key;
                var businessEventIds = item.ToList();
                if (!businessEventIds.Any())
                {
                    continue;
                }

                // Each group is deleted by the service for its event type. Types not listed here,
                // such as adjustments of other kinds, are left in place.
                switch (businessEventType)
                {
                    case BusinessEventOfType.CashPayment:
                        CashPaymentService.DeleteItems(businessEventIds);
                        break;
                    case BusinessEventOfType.CashReceipt:
                        CashReceiptService.DeleteItems(businessEventIds);
                        break;
                    case BusinessEventOfType.TransferMoney:
                        TransferMoneyEventService.DeleteItems(businessEventIds);
                        break;
                    case BusinessEventOfType.ReceivePayment:
                        ReceivePaymentEventService.DeleteItems(businessEventIds);
                        break;
                    case BusinessEventOfType.BillPayment:
                        PayBillEventService.DeleteItems(businessEventIds);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the request's bank transaction lines into both lists unchanged. A missing
        /// BankFeedTransactionId becomes 0, a missing MatchingType becomes Manual, and no rule id
        /// is set. A null or empty set of lines succeeds and leaves both lists untouched.
        /// </summary>
        private BusinessResult<Unit> ProcessBankTransactionLines(IBankTransactionApprovalRequest request, IList<IBankTransactionApprovalLine> journalLines, IList<IBankFeedApproveJournalLine> toBeApprovedJournalLines)
        {
            if (request.BankTransactionLines is null || !request.BankTransactionLines.Any())
            {
                return BusinessResult.Success();
            }

            var transactionLines = request.BankTransactionLines.Select(line => new BankFeedApproveJournalLine
            {
                BankFeedTransactionId = line.BankFeedTransactionId ?? 0,
                JournalLineId = line.JournalLineId,
                BusinessEventId = line.BusinessEventId,
                EventId = line.EventId,
                BankFeedRuleId = null,
                MatchingType = line.MatchingType ?? BankFeedMatchingType.Manual
            });

            toBeApprovedJournalLines.AddRange(transactionLines);
            journalLines.AddRange(request.BankTransactionLines);

            return BusinessResult.Success();
        }

        private BusinessResult<Unit> ProcessAdjustments(IBankTransactionApprovalRequest request, IList<IBankTransactionApprovalLine> journalLines, IList<IBankFeedApproveJournalLine> toBeApprovedJournalLines)
        {
            // Adjustments are skipped when there are none, or when every adjustment has no lines,
            // so no events are created for empty input.
            if (request.Adjustments is null || !request.Adjustments.Any() || request.Adjustments.All(x => !x.Lines.Any()))
            {
                return BusinessResult.Success();
            }

            var adjustmentsResult = CreateAdjustmentEvents(request.BankFeedTransactionId, request.Adjustments);
            if (!adjustmentsResult.IsSuccess)
            {
                // When creating the events fails, the error is passed on and neither list is
                // changed.
                return BusinessResult.Failure<Unit>(adjustmentsResult.Error);
            }

            // Each created adjustment is queued for approval as AutoCreateEventMatching, carrying
            // the rule id returned with it.
            var transactionLines = adjustmentsResult.Success.Select(a => new BankFeedApproveJournalLine
            {
                BankFeedTransactionId = a.BankFeedTransactionId,
                JournalLineId = a.JournalLineId,
                BusinessEventId = a.BusinessEventId,
                EventId = a.EventId,
                BankFeedRuleId = a.BankFeedRuleId,
                MatchingType = BankFeedMatchingType.AutoCreateEventMatching,
            });
            toBeApprovedJournalLines.AddRange(transactionLines);

            // The matching approval line takes the event type from the response, or the enum
            // default when it is null. No JournalLineId is set on it.
            var approvalLines = adjustmentsResult.Success.Select(a => new BankTransactionApprovalLine
            {
                BusinessEventType = a.BusinessEventOfType.GetValueOrDefault(),
                BankFeedTransactionId = a.BankFeedTransactionId,
                BusinessEventId = a.BusinessEventId,
                EventId = a.EventId
            });
            journalLines.AddRange(approvalLines);

            return BusinessResult.Success();
        }

        /// <summary>
        /// Returns one flat list of responses across all adjustments, in input order. The result is
        /// a failure on the first adjustment that fails.
        /// </summary>
        private BusinessResult<IList<AdjustmentResponse>> CreateAdjustmentEvents(int bankFeedTransactionId, IAdjustment[] adjustments)
        {
            ISAPIBankFeedTransaction transaction;
            using (var context = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                transaction = BankFeedsRepository.GetBankFeedTransactions(context, new[] { bankFeedTransactionId }).FirstOrDefault();
            }
            // The transaction's Note is used as the bank transaction note. When the Note is null or
            // empty, the Description is used instead.
            var bankTransactionNote = string.IsNullOrEmpty(transaction.Note) ? transaction.Description : transaction.Note;
            var adjustmentsResponse = new List<AdjustmentResponse>();
            // Tax codes are loaded once and shared by every adjustment, keyed by id.
            var taxCodesById = TaxCodeService.GetAllItems().ToDictionary(a => a.Id, a => a);

            foreach (var adjustmentEvent in adjustments)
            {
                BusinessResult<IList<AdjustmentResponse>> response;
                // Only CashPayment takes the spend-money path. Every other type, including
                // CashReceipt, goes to the receive-money path.
                switch(adjustmentEvent.BusinessEventType)
                {
                    case BusinessEventOfType.CashPayment:
                        response = CreateSpendMoneyToAllocateCashPaymentAdjustment(adjustmentEvent, bankFeedTransactionId, adjustmentEvent.BusinessEventType, bankTransactionNote, taxCodesById);
                        break;
                    default:
                        response = CreateReceiveMoneyToAllocateCashReceiptAdjustment(adjustmentEvent, bankFeedTransactionId, adjustmentEvent.BusinessEventType, bankTransactionNote, taxCodesById);
                        break;
                }

                // On the first failure, the responses gathered so far are dropped and only the
                // error is returned. Later adjustments are not attempted.
                if (!response.IsSuccess)
                {
                    return BusinessResult.Failure<IList<AdjustmentResponse>>(response.Error);
                }

                adjustmentsResponse.AddRange(response.Success);
            }

            return BusinessResult.Success<IList<AdjustmentResponse>>(adjustmentsResponse);
        }
    }
}

/*
 * Reallocates an existing receipt or payment event to a bank feed transaction.
 * ReallocateBankTransaction loads the event and rejects every other event kind. Inside one
 * transaction scope it can store the matching type, then rewrites the receipt or payment from the
 * allocation line, then approves the bank feed line against the event's journal. The steps are
 * chained with Try on BusinessResult, and the scope is completed only when the final result is a
 * success. For receipts, the event is reloaded, patched field by field, its lines rebuilt in patch
 * order, and tax set per line by index before processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        private ApproveTransactionValidationResult ValidateUnapproveTransactionCore(
            IEnumerable<IJournalLine> reconciledJournalLines,
            IEnumerable<IBankFeedJournalLine> bankFeedJournalLines)
        {
            var result = new ApproveTransactionValidationResult();
            // The lines are copied into the result's own collection, so the removals below leave
            // the caller's sequence untouched.
            foreach (var jl in bankFeedJournalLines)
            {
                result.BankFeedJournalLine.Add(jl);
            }

            foreach (var reconciledJournalLine in reconciledJournalLines)
            {
                // First throws if no remaining bank feed line points at this journal line,
                // including when a reconciled Id repeats after its line has already been removed.
                var matchingBankFeedLine =
                    result.BankFeedJournalLine.First(a => a.JournalLineId == reconciledJournalLine.Id);

                var validationResult = new ValidationResult(ValidationCodes.JournalLineAlreadyReconciled,
                    Severity.Error)
                {
                    BusinessObject = matchingBankFeedLine,
                    PropertyName = "JournalLineId",
                    Severity = Severity.Error
                };
                result.ValidationResults.Add(validationResult);
                result.BankFeedJournalLine.Remove(matchingBankFeedLine);
            }

            return result;
        }

        /// <summary>
        /// shouldPersistMatchingType decides whether the allocation line's matching type is also
        /// written to the bank feed record before the event is updated.
        /// </summary>
        public IBankFeedAllocationResponse ReallocateBankTransaction(IBankTransactionAllocationLine bankFeedTransactionLine,
            int businessEventId, bool shouldPersistMatchingType = false)
        {
            var businessEvent = _businessEventService.GetEventById(businessEventId);
            // Only receipt and payment events are let through.
            if (businessEvent is ICashReceiptEvent == false && businessEvent is ICashPaymentEvent == false)
            {
                // Events that are neither receipts nor payments get a NotImplemented error, and no
                // transaction scope is opened.
                return new BankFeedAllocationResponse
                {
                    BankFeedTransactionId = bankFeedTransactionLine.BankFeedTransactionId,
                    Error = new BankTransactionOperationError
                    {
                        Code = BankTransactionOperationErrorCode.NotImplemented
                    }
                };
            }

            BusinessResult<BankFeedAllocationResponse> allocationResult;
            using (var ts = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                // Tax codes are loaded once and keyed by Id, so the per-line tax step can look
                // them up without further queries; ToDictionary throws if two codes share an Id.
                var taxCodes = TaxCodeService.GetAllItems().ToDictionary(a => a.Id, a => a);

                // The order is matching type, then receipt or payment update, then approval, all
                // under the same scope. The receipt branch is chosen by the event's interface, and
                // the event is then cast to the concrete class.
                allocationResult = (shouldPersistMatchingType
                        ? UpdateBankFeedMatchingType(bankFeedTransactionLine.BankFeedTransactionId, bankFeedTransactionLine.MatchingType)
                        : BusinessResult.Success())
                    .Try(t => (businessEvent is ICashReceiptEvent
                        ? UpdateReceiveMoney(businessEvent as CashReceiptEvent, bankFeedTransactionLine as BankTransactionAllocationLine, taxCodes)
                        : UpdateSpendMoney(businessEvent as CashPaymentEvent, bankFeedTransactionLine as BankTransactionAllocationLine, taxCodes))
                        .Try(r => Approve(bankFeedTransactionLine, businessEventId, businessEvent.EventId)));

                // A failed result leaves the scope uncompleted when it is disposed, so the writes
                // above are not completed.
                if (allocationResult.IsSuccess)
                {
                    ts.Complete();
                }
            }

            // The response is built after the scope is disposed. A failure becomes an error
            // response that keeps the bank feed transaction id.
            return RebuildAllocationResponse(allocationResult, bankFeedTransactionLine.BankFeedTransactionId);
        }

        /// <summary>
        /// Opens its own adapter context and commits it, storing the enum as its integer value. The
        /// shown code returns success unconditionally.
        /// </summary>
        private BusinessResult<Unit> UpdateBankFeedMatchingType(int bankFeedTransactionId, BankFeedMatchingType matchingType)
        {
            using (var context = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                BankFeedsRepository.UpdateBankFeedJournalLineMatchingType(context, bankFeedTransactionId, (int)matchingType);
                context.Commit();
            }
            return BusinessResult.Success();
        }

        /// <summary>
        /// On failure, builds a fresh response from the bank feed id and the error; on success,
        /// returns the response carried by the result unchanged.
        /// </summary>
        private BankFeedAllocationResponse RebuildAllocationResponse(
            BusinessResult<BankFeedAllocationResponse> result, int bankFeedTransactionId)
        {
            if (result.IsSuccess == false)
            {
                return new BankFeedAllocationResponse
                {
                    BankFeedTransactionId = bankFeedTransactionId,
                    Error = result.Error
                };
            }

            return result.Success;
        }

        /// <summary>
        /// Approves the bank feed line against the event's first journal transaction and builds the
        /// summary response. First throws if the event has no journal transaction, or if the
        /// approval returns no line for this bank feed id. The line built here is passed to
        /// ApproveTransaction with false as its third argument.
        /// </summary>
        private BusinessResult<BankFeedAllocationResponse> Approve(IBankTransactionAllocationLine allocationLine,
            int businessEventId, string eventId)
        {
            var journalTransaction = JournalService.GetTransactionsByEvent(businessEventId).First();

            var approveJournalLine = NewBankFeedJournalLine(allocationLine.BankFeedTransactionId, businessEventId,
                eventId, journalTransaction, allocationLine.BankAccountId, allocationLine.BusinessEventType, allocationLine.MatchingType);
            var bankFeedApproveTransaction = ApproveTransaction(allocationLine.BankAccountId,
                approveJournalLine, false);
            var approvedBankFeedLine =
                bankFeedApproveTransaction.First(jl => jl.BankFeedTransactionId == allocationLine.BankFeedTransactionId);

            var isReportable = allocationLine.IsReportable;
            // HasQuantity is true only when some line has a unit count that is both set and
            // non-zero; lines with null or 0 do not count.
            var hasQuantity = allocationLine.JournalLines.Any(x => x.UnitCount.HasValue && x.UnitCount != 0);

            var allocatedEntityName = SplitAccountsAllocationText;
            int? allocatedEntityId = null;
            string taxCode = null;

            // With exactly one journal line, the response names that line's account, account id
            // and tax code. With two or more lines it keeps SplitAccountsAllocationText, and the
            // id and tax code stay null.
            if (allocationLine.JournalLines.Length == 1)
            {
                allocatedEntityName =
                    AccountService.GetItemById(allocationLine.JournalLines.First().AccountId).AccountName;
                allocatedEntityId = allocationLine.JournalLines.First().AccountId;
                taxCode = TaxCodeService.GetItemById(allocationLine.JournalLines.First().TaxCodeId).Code;
            }

            return BusinessResult.Success(new BankFeedAllocationResponse
            {
                BankFeedTransactionId = allocationLine.BankFeedTransactionId,
                BusinessEventId = businessEventId,
                BusinessEventType = allocationLine.BusinessEventType,
                EventIdentifier = journalTransaction.EventIdentifier,
                JournalLineId = approvedBankFeedLine.JournalLineId,
                AllocateOrMatch = allocatedEntityName,
                IsReportable = isReportable,
                HasQuantity = hasQuantity,
                AccountId = allocatedEntityId,
                TaxCode = taxCode
            });
        }

        /// <summary>
        /// Builds a one-element list describing the approval. It links the journal line that posts
        /// to the bank account in the direction that fits the event type, has no rule id, and
        /// carries the given matching type.
        /// </summary>
        private IEnumerable<IBankFeedApproveJournalLine> NewBankFeedJournalLine(int bankFeedTransactionId,
            int? updatedId, string eventId, IJournalTransaction journalTransaction, int accountId,
            BusinessEventOfType type, BankFeedMatchingType bankFeedMatchingType)
        {
            // Receipts credit the searched line and other types debit it. For example, a
            // CashReceipt with bank account 12 picks the first line with AccountId 12 and IsCredit
            // true; if there is none, JournalLineId stays null.
            var isCreditLine = type == BusinessEventOfType.CashReceipt || type == BusinessEventOfType.ReceiveMoney;
            var matchingJournalLine =
                journalTransaction.JournalLines.FirstOrDefault(jl =>
                    jl.AccountId == accountId && jl.IsCredit == isCreditLine);

            var newBankFeedJournalLine = new List<IBankFeedApproveJournalLine>();

            newBankFeedJournalLine.Add(new BankFeedApproveJournalLine
                {
                    BankFeedTransactionId = bankFeedTransactionId,
                    JournalLineId = matchingJournalLine?.Id,
                    BusinessEventId = updatedId,
                    EventId = eventId,
                    BankFeedRuleId = null,
                    MatchingType = bankFeedMatchingType
                });
            return newBankFeedJournalLine;
        }

        /// <summary>
        /// Builds a patch from the allocation and the existing event. The event's EventId becomes
        /// the description, its date and connected id are kept, null line amounts become 0, and
        /// IsTaxInclusive is true only when the property exists and converts to true. The patch is
        /// then applied to a freshly loaded receipt, tax is recalculated, and the receipt is
        /// processed.
        /// </summary>
        private BusinessResult<BusinessEventResult> UpdateReceiveMoney(
            CashReceiptEvent businessEvent,
            BankTransactionAllocationLine allocation,
            IDictionary<int, ITaxCode> taxCodes)
        {
            var receiveMoneyPatch = new ReceiveMoneyPatch
            {
                CardId = allocation.CardId,
                Memo = allocation.Memo,
                AccountId = allocation.BankAccountId,
                Description = businessEvent.EventId,
                DateOccurred = businessEvent.DateOccurred,
                OriginalReceiveMoneyId = businessEvent.ConnectedBusinessEventId,
                IsTaxInclusive = businessEvent.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen) &&
                                 Convert.ToBoolean(businessEvent.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen]
                                     .Value),
                Lines = allocation.JournalLines.Select(jl => new ReceiveMoneyLinePatch
                {
                    AccountId = jl.AccountId,
                    Amount = jl.Amount.GetValueOrDefault(),
                    Description = jl.Description,
                    JobId = jl.JobId,
                    TaxCodeId = jl.TaxCodeId,
                    UnitCount = jl.UnitCount
                }).ToArray()
            };

            // The receipt is reloaded by the event's RecordID, so the patch is applied to the
            // stored record rather than to the instance passed in.
            return GetReceiveMoneyById(businessEvent.RecordID)
                .Try(cre => MapPatchToReceiveMoney(receiveMoneyPatch, cre.Success))
                .Try(cre => CalculateReceiveMoneyTax(receiveMoneyPatch, cre.Success, taxCodes))
                .Try(cre => ProcessReceiveMoney(cre.Success));
        }

        /// <summary>
        /// A null lookup becomes a MatchedBusinessEventNotFound failure. The explicit cast throws
        /// if the service returns another event type.
        /// </summary>
        private BusinessResult<CashReceiptEvent> GetReceiveMoneyById(int id)
        {
            var existingReceiveMoney = (CashReceiptEvent)CashReceiptService.GetItemById(id);
            if (existingReceiveMoney != null)
            {
                return BusinessResult.Success(existingReceiveMoney);
            }

            return BusinessResult.Failure<CashReceiptEvent>(new BankTransactionOperationError()
            {
                Code = BankTransactionOperationErrorCode.MatchedBusinessEventNotFound,
            });
        }

        private BusinessResult<CashReceiptEvent> MapPatchToReceiveMoney(
            ReceiveMoneyPatch receiveMoneyPatch,
            CashReceiptEvent cashReceiptEvent)
        {
            // Patch this cash receipt
            cashReceiptEvent.AccountId = receiveMoneyPatch.AccountId;
            cashReceiptEvent.CardId = receiveMoneyPatch.CardId;
            // A missing date becomes the default DateTime value.
            cashReceiptEvent.DateOccurred = receiveMoneyPatch.DateOccurred.GetValueOrDefault();
            cashReceiptEvent.Description = receiveMoneyPatch.Description?.Trim();
            cashReceiptEvent.Memo = receiveMoneyPatch.Memo;
            // UpdateReceiveMoney copies the event's connected id into OriginalReceiveMoneyId, so
            // the link is kept.
            cashReceiptEvent.ConnectedBusinessEventId = receiveMoneyPatch.OriginalReceiveMoneyId;

            // Properties are mapped before lines; the tax step later reads IsTaxInclusive from the
            // patch, not from these properties.
            MapReceiveMoneyIsTaxInclusiveProperties(receiveMoneyPatch, cashReceiptEvent);
            MapReceiveMoneyLines(receiveMoneyPatch, cashReceiptEvent);

            return BusinessResult.Success(cashReceiptEvent);
        }

        private void MapReceiveMoneyIsTaxInclusiveProperties(
            ReceiveMoneyPatch receiveMoneyPatch,
            CashReceiptEvent cashReceiptEvent)
        {
            // UpdateReceiveMoney always assigns a bool here, so Value does not throw on that path.
            var isTaxInclusiveProperty = new PropertyObject(receiveMoneyPatch.IsTaxInclusive.Value);
            cashReceiptEvent.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = isTaxInclusiveProperty;
        }

        /// <summary>
        /// Rebuilds the receipt's lines in patch order. It reuses an existing line whose Id equals
        /// the patch RecordID and otherwise asks the service for a new line. Existing lines that no
        /// patch line names are dropped.
        /// </summary>
        private void MapReceiveMoneyLines(
            ReceiveMoneyPatch receiveMoneyPatch,
            CashReceiptEvent cashReceiptEvent)
        {
            // Map the existing lines so the history is preserved.
            var existingLines = cashReceiptEvent.Lines;
            var updatedLines = new List<ICashReceiptEventLineBase>();
            receiveMoneyPatch.Lines.ForEach(line =>
            {
                // SingleOrDefault throws if two existing lines share the same Id.
                var existingLine = existingLines.SingleOrDefault(l => l.Id == line.RecordID);

                // create a new receive money line if we don't have one
                if (existingLine == null)
                {
                    existingLine = CashReceiptService.GetNewLine();
                }

                existingLine.AccountId = line.AccountId;
                existingLine.Amount.Value = line.Amount.GetValueOrDefault();
                existingLine.Description = line.Description;
                existingLine.JobId = line.JobId;
                ((CashReceiptEventLine)existingLine).UnitCount = line.UnitCount;
                ((CashReceiptEventLine)existingLine).RecordID = line.RecordID.GetValueOrDefault();
                updatedLines.Add(existingLine);
            });

            // The lookup above reads this same collection, so clearing it must wait until every
            // patch line has been matched.
            cashReceiptEvent.Lines.Clear();
            cashReceiptEvent.Lines.AddRange(updatedLines);
        }

        /// <summary>
        /// Pairs event line i with patch line i, relying on MapReceiveMoneyLines to keep the
        /// patch's order and count. The first line with an unknown tax code, or a tax code of a
        /// type IsTaxCodeTypeValid rejects, stops the loop with a failure; earlier lines keep the
        /// tax already set on them.
        /// </summary>
        private BusinessResult<CashReceiptEvent> CalculateReceiveMoneyTax(
            ReceiveMoneyPatch receiveMoneyPatch,
            CashReceiptEvent cashReceiptEvent,
            IDictionary<int, ITaxCode> taxCodes)
        {
            for (var i = 0; i < cashReceiptEvent.Lines.Count; i++)
            {
                var line = receiveMoneyPatch.Lines[i];

                // A null TaxCodeId is looked up as key 0.
                var taxCode = taxCodes.ContainsKey(line.TaxCodeId.GetValueOrDefault())
                    ? taxCodes[line.TaxCodeId.GetValueOrDefault()]
                    : null;

                if (taxCode == null)
                {
                    return BusinessResult.Failure<CashReceiptEvent>(new BankTransactionOperationError()
                    {
                        Code = BankTransactionOperationErrorCode.TaxCodeNotFound
                    });
                }

                if (IsTaxCodeTypeValid(taxCode) == false)
                {
                    return BusinessResult.Failure<CashReceiptEvent>(new BankTransactionOperationError()
                    {
                        Code = BankTransactionOperationErrorCode.TaxCodeNotValidType
                    });
                }

                // The tax-inclusive overload also receives the patch line's amount, while the
                // exclusive call passes no amount.
                if (receiveMoneyPatch.IsTaxInclusive.GetValueOrDefault())
                {
                    TaxCalculator.SetTaxLocally(
                        cashReceiptEvent,
                        i,
                        taxCode,
                        line.Amount.GetValueOrDefault(),
                        taxCodes,
                        false);
                }
                else
                {
                    TaxCalculator.SetTaxLocally(
                        cashReceiptEvent,
                        i,
                        taxCode,
                        taxCodes,
                        false);
                }
            }

            return BusinessResult.Success(cashReceiptEvent);
        }
    }
}

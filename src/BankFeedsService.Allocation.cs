/*
 * Allocates a bank feed transaction by turning its journal lines into a spend money or receive
 * money event, setting tax on each line, and then approving the bank feed transaction against the
 * journal transaction that event produced. AllocateBankTransaction loads the needed tax codes once
 * into a dictionary keyed by id and passes it to every later step. A second path updates an
 * existing spend money event: it loads the event, copies a patch onto it, recalculates tax per
 * line and saves it through the container service. These steps are chained with Try, each
 * receiving the previous result's Success value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using BankTransactionError = VALNEVIK.Huxley.API.Services.BankFeeds.BankTransactionOperationErrorCode;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        /// <summary>
        /// Returns false for Exempt or Exclusion codes, and for a Group code if any direct child is
        /// Exempt or Exclusion. For example, a group whose children are a normal code and an Exempt
        /// code gives false.
        /// </summary>
        private bool IsTaxCodeTypeValid(ITaxCode taxCode)
        {
            if (taxCode.CodeType == TaxCodeType.Exempt || taxCode.CodeType == TaxCodeType.Exclusion)
            {
                return false;
            }

            if (taxCode.CodeType == TaxCodeType.Group)
            {
                // Only one level of children is inspected, so a child that is itself a group is
                // judged by its own CodeType alone.
                foreach (var childCode in taxCode.ChildrenCalculationCollection)
                {
                    if (childCode.CodeType == TaxCodeType.Exempt || childCode.CodeType == TaxCodeType.Exclusion)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private BusinessResult<BusinessEventResult> ProcessReceiveMoney(CashReceiptEvent cashReceiptEvent)
        {
            // The container reports the saved id and event identifier through out parameters, and
            // this method has no failure branch.
            ReceiveMoneyContainerService.ProcessContainer(new ReceiveMoneyContainer { CashReceiptEvent = cashReceiptEvent }, out int? updatedId, out string eventId);
            return BusinessResult.Success(new BusinessEventResult { UpdatedId = updatedId, EventId = eventId });
        }

        private BusinessResult<BusinessEventResult> UpdateSpendMoney(CashPaymentEvent businessEvent,
            BankTransactionAllocationLine allocation, IDictionary<int, ITaxCode> taxCodes)
        {
            // The patch takes card, memo and reportable flag from the allocation, but takes
            // description, date, linked id and statement text from the existing event.
            // IsTaxInclusive is false unless the event already holds the on-screen tax-inclusive
            // property.
            var spendMoneyPatch = new SpendMoneyPatch
            {
                CardId = allocation.CardId,
                Memo = allocation.Memo,
                IsReportable = allocation.IsReportable.GetValueOrDefault(),
                AccountId = allocation.BankAccountId,
                Description = businessEvent.EventId,
                DateOccurred = businessEvent.DateOccurred,
                OriginalSpendMoneyId = businessEvent.ConnectedBusinessEventId,
                StatementText = businessEvent.Text01,
                IsTaxInclusive = businessEvent.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen) &&
                                 Convert.ToBoolean(businessEvent.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen].Value),
                Lines = allocation.JournalLines.Select(jl => new SpendMoneyLinePatch
                {
                    AccountId = jl.AccountId,
                    Amount = jl.Amount,
                    Description = jl.Description,
                    JobId = jl.JobId,
                    TaxCodeId = jl.TaxCodeId,
                    UnitCount = jl.UnitCount,
                }).ToArray()
            };

            // Mapping must run before tax calculation, because the tax step indexes the event
            // lines that the mapping rebuilt.
            return GetSpendMoneyById(businessEvent.RecordID)
                .Try(cpe => MapPatchToSpendMoney(spendMoneyPatch, cpe.Success))
                .Try(cpe => CalculateSpendMoneyTax(spendMoneyPatch, cpe.Success, taxCodes))
                .Try(cpe => ProcessSpendMoney(cpe.Success));
        }
        

        private BusinessResult<CashPaymentEvent> GetSpendMoneyById(int id)
        {
            var existingSpendMoney = (CashPaymentEvent)CashPaymentService.GetItemById(id);

            // A null lookup becomes a LinkedSpendMoneyIdNotExist failure instead of an exception.
            return existingSpendMoney != null
                ? BusinessResult.Success(existingSpendMoney)
                : BusinessResult.Failure<CashPaymentEvent>(new BankTransactionOperationError
                {
                    Code = BankTransactionError.LinkedSpendMoneyIdNotExist
                });
        }

        private BusinessResult<CashPaymentEvent> MapPatchToSpendMoney(SpendMoneyPatch spendMoneyPatch, CashPaymentEvent cashPaymentEvent)
        {
            // Taxable payments reporting is set only when a card is present and the patch is
            // reportable.
            cashPaymentEvent.TaxablePaymentsReporting = spendMoneyPatch.CardId != null && spendMoneyPatch.IsReportable;
            cashPaymentEvent.AccountId = spendMoneyPatch.AccountId;
            cashPaymentEvent.CardId = spendMoneyPatch.CardId;
            cashPaymentEvent.DateOccurred = spendMoneyPatch.DateOccurred;
            // The null-conditional calls keep a null description or statement text as null.
            // Otherwise the description is trimmed and the statement text is upper-cased.
            cashPaymentEvent.Description = spendMoneyPatch.Description?.Trim();
            cashPaymentEvent.Memo = spendMoneyPatch.Memo;
            // A patch without a Uid leaves the event's existing UID unchanged.
            cashPaymentEvent.UID = spendMoneyPatch.Uid ?? cashPaymentEvent.UID;
            cashPaymentEvent.ConnectedBusinessEventId = spendMoneyPatch.OriginalSpendMoneyId;
            cashPaymentEvent.Text01 = spendMoneyPatch.StatementText?.ToUpper();

            MapSpendMoneyIsTaxInclusiveProperties(spendMoneyPatch, cashPaymentEvent);
            MapSpendMoneyLines(spendMoneyPatch, cashPaymentEvent);

            return BusinessResult.Success(cashPaymentEvent);
        }

        private void MapSpendMoneyIsTaxInclusiveProperties(SpendMoneyPatch spendMoneyPatch, CashPaymentEvent cashPaymentEvent)
        {
            // A null IsTaxInclusive is stored as false, and it replaces any value the event
            // already had.
            var updatedProperty = new PropertyObject(spendMoneyPatch.IsTaxInclusive.GetValueOrDefault());
            cashPaymentEvent.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = updatedProperty;
        }

        private void MapSpendMoneyLines(SpendMoneyPatch spendMoneyPatch, CashPaymentEvent cashPaymentEvent)
        {
            var original = cashPaymentEvent.Lines;
            var updated = new List<ICashPaymentEventLineBase>();

            spendMoneyPatch.Lines.ForEach(line =>
            {
                // Patch lines are matched to existing lines by id, and unmatched ones get a fresh
                // line from the service. SingleOrDefault throws if two existing lines share an id.
                // Existing lines absent from the patch are dropped, because the list is rebuilt.
                var lineToUpdate = original.SingleOrDefault(l => l.Id == line.RecordID) ?? CashPaymentService.GetNewLine();

                // Reading Value on the patch amount throws when that amount is null.
                lineToUpdate.Amount.Value = line.Amount.Value;
                lineToUpdate.AccountId = line.AccountId;
                lineToUpdate.Description = line.Description;
                lineToUpdate.JobId = line.JobId;
                ((CashPaymentEventLine)lineToUpdate).UnitCount = line.UnitCount;
                ((CashPaymentEventLine)lineToUpdate).RecordID = line.RecordID;
                updated.Add(lineToUpdate);
            });

            // Clearing and refilling keeps the same Lines collection, now ordered exactly as the
            // patch lines.
            cashPaymentEvent.Lines.Clear();
            cashPaymentEvent.Lines.AddRange(updated);
        }

        private BusinessResult<CashPaymentEvent> CalculateSpendMoneyTax(SpendMoneyPatch spendMoneyPatch, CashPaymentEvent cashPaymentEvent,
            IDictionary<int, ITaxCode> taxCodes)
        {
            // The loop is bounded by the event's line count but reads patch lines by the same
            // index. This works because the mapping step produced one event line per patch line,
            // in patch order.
            for (var i = 0; i < cashPaymentEvent.Lines.Count; i++)
            {
                var line = spendMoneyPatch.Lines[i];
                // A tax code id missing from the dictionary fails the whole update at the first
                // such line. Lines before it have already had tax set.
                var taxCode = taxCodes.ContainsKey(line.TaxCodeId) ? taxCodes[line.TaxCodeId] : null;

                if (taxCode == null)
                {
                    return BusinessResult.Failure<CashPaymentEvent>(new BankTransactionOperationError
                    {
                        Code = BankTransactionError.CashTransactionWrongTaxCode
                    });
                }

                // In tax-inclusive mode the line amount is passed to SetTaxLocally; in the
                // exclusive mode that overload takes no amount.
                if (spendMoneyPatch.IsTaxInclusive.GetValueOrDefault())
                {
                    CashPaymentServiceLocalTax.SetTaxLocally(cashPaymentEvent, i, taxCode, line.Amount.GetValueOrDefault(), taxCodes,
                        isForCalculation: false);
                }
                else
                {
                    CashPaymentServiceLocalTax.SetTaxLocally(cashPaymentEvent, i, taxCode, taxCodes, isForCalculation: false);
                }
            }

            return BusinessResult.Success(cashPaymentEvent);
        }

        private BusinessResult<BusinessEventResult> ProcessSpendMoney(CashPaymentEvent cashPaymentEvent)
        {
            // The extra results output is not used; only the id, event identifier and UID are
            // returned.
            SpendMoneyContainerService.ProcessContainer(new SpendMoneyContainer { CashPaymentEvent = cashPaymentEvent }, out int? updatedId,
                out string eventId, out Guid? uid, out var results);
            return BusinessResult.Success(new BusinessEventResult { UpdatedUid = uid, UpdatedId = updatedId, EventId = eventId });
        }

        /// <summary>
        /// Any event type other than SpendMoney is treated as a receipt. Complete is reached only
        /// if both creation and approval return without throwing.
        /// </summary>
        public IBankFeedAllocationResponse AllocateBankTransaction(IBankTransactionAllocationLine allocationLine)
        {
            using (var transaction = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                // Tax codes for all lines are loaded in one call, and the dictionary is shared by
                // event creation and approval.
                var taxCodeIds = allocationLine.JournalLines.Select(line => line.TaxCodeId);
                var taxCodes = TaxCodeService.GetMultipleItemsById(taxCodeIds).ToDictionary(x => x.Id, x => x);

                var createEventResult =
                    allocationLine.BusinessEventType == BusinessEventOfType.SpendMoney
                        ? CreateCashPaymentEvent(allocationLine, taxCodes)
                        : CreateCashReceiptEvent(allocationLine, taxCodes);

                // A null business event id is passed on as 0.
                var approveResult = ApproveBankTransaction(allocationLine, allocationLine.BankAccountId, createEventResult.BusinessEventId.GetValueOrDefault(), createEventResult.EventIdentifier, taxCodes);

                transaction.Complete();

                return approveResult;
            }
        }

        private IBankFeedAllocationResponse ApproveBankTransaction(IBankTransactionAllocationLine allocationLine, int accountId, int businessEventId, string eventId, Dictionary<int, ITaxCode> taxCodes)
        {
            // First throws if the new event produced no journal transaction.
            var journalTransaction = JournalService.GetTransactionsByEvent(businessEventId).First();
            var bankFeedApproveJournalLines = NewBankFeedJournalLine(allocationLine.BankFeedTransactionId, businessEventId, eventId, journalTransaction, accountId, allocationLine.BusinessEventType, allocationLine.MatchingType);
            // Approval can return several lines, so the one for this bank feed transaction is
            // picked by its id.
            var approvedLine = ApproveTransaction(accountId, bankFeedApproveJournalLines, false).First(jl => jl.BankFeedTransactionId == allocationLine.BankFeedTransactionId);
            var isReportable = allocationLine.IsReportable;
            // HasQuantity is true when any line has a unit count that is neither null nor zero.
            var hasQuantity = allocationLine.JournalLines.Any(x => x.UnitCount != null && x.UnitCount != 0);
            // The split-accounts text is the default, and it is replaced only when exactly one
            // line exists.
            var allocateOrMatch = SplitAccountsAllocationText;
            int? singleAccountId = null;
            string singleTaxCode = null;

            // With one line, for example account 5 and tax code id 3, the response shows that
            // account's name, AccountId 5 and the code of tax code 3. With zero or several lines,
            // AccountId and TaxCode stay null.
            if (allocationLine.JournalLines.Length == 1)
            {
                var journalLine = allocationLine.JournalLines.First();
                allocateOrMatch = AccountService.GetItemById(journalLine.AccountId).AccountName;
                singleAccountId = journalLine.AccountId;
                // The indexer throws if the line's tax code was not among the loaded codes.
                singleTaxCode = taxCodes[journalLine.TaxCodeId].Code;
            }

            return new BankFeedAllocationResponse
            {
                BankFeedTransactionId = allocationLine.BankFeedTransactionId,
                BusinessEventId = businessEventId,
                BusinessEventType = allocationLine.BusinessEventType,
                EventIdentifier = journalTransaction.EventIdentifier,
                JournalLineId = approvedLine.JournalLineId,
                AllocateOrMatch = allocateOrMatch,
                IsReportable = isReportable,
                AccountId = singleAccountId,
                TaxCode = singleTaxCode,
                HasQuantity = hasQuantity
            };
        }

        /// <summary>
        /// Only the feed transaction id, event id and identifier are filled here.
        /// AllocateBankTransaction then uses the id and identifier for approval.
        /// </summary>
        private BankFeedAllocationResponse CreateCashReceiptEvent(IBankTransactionAllocationLine allocationLine, Dictionary<int, ITaxCode> taxCodes)
        {
            ReceiveMoneyContainerService.ProcessContainer(new ReceiveMoneyContainer { CashReceiptEvent = BuildCashReceiptEvent(allocationLine, taxCodes) }, out var updatedId, out var eventId);

            return new BankFeedAllocationResponse
            {
                BankFeedTransactionId = allocationLine.BankFeedTransactionId,
                BusinessEventId = updatedId,
                EventIdentifier = eventId
            };
        }

        /// <summary>
        /// The index follows the order in which ToCashReceiptEvent added the lines, so each SetTax
        /// call targets the line built from the same journal line.
        /// </summary>
        private ICashReceiptEvent BuildCashReceiptEvent(IBankTransactionAllocationLine allocationLine, Dictionary<int, ITaxCode> taxCodes)
        {
            var cashReceiptEvent = ToCashReceiptEvent(allocationLine);

            var index = 0;
            foreach (var line in allocationLine.JournalLines)
            {
                // A tax code id missing from the dictionary throws here rather than returning a
                // failure result.
                var taxCode = taxCodes[line.TaxCodeId];
                // The raw allocation line amount is passed, with null becoming zero.
                CashReceiptService.SetTax(cashReceiptEvent, index, taxCode, line.Amount.GetValueOrDefault());
                index++;
            }
            return cashReceiptEvent;
        }

        private ICashReceiptEvent ToCashReceiptEvent(IBankTransactionAllocationLine transactionLine)
        {
            var cashReceiptEvent = new CashReceiptEvent
            {
                AccountId = transactionLine.BankAccountId,
                DateOccurred = transactionLine.DateOccurred,
                CardId = transactionLine.CardId,
                Memo = transactionLine.Memo,
            };
            cashReceiptEvent.Lines.AddRange(transactionLine.JournalLines.Select(journalLine => new CashReceiptEventLine
            {
                AccountId = journalLine.AccountId,
                Amount = journalLine.Amount,
                Description = journalLine.Description,
                JobId = journalLine.JobId,
                UnitCount = journalLine.UnitCount,
            }));

            // Receipts built here are always marked tax-inclusive on screen, whereas the spend
            // money update reads this flag from the existing event.
            cashReceiptEvent.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);

            // Records which window created the event, using CommandCenterWindowId.
            cashReceiptEvent.Properties[EventPropertyKeys.CreatedByScreen] = new PropertyObject(CommandCenterWindowId);
            return cashReceiptEvent;
        }
    }
}

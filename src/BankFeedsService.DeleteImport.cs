/*
 * Builds cash payment events from bank feed allocation lines, reads bank feed journal lines, and
 * deletes an imported bank feed event together with everything created from it. Deletion runs
 * inside one transaction scope. It checks that the event exists and that no dates fall before the
 * lock date, unapproves the matched journal lines, then reverses or deletes the business events
 * the feed created. Finally it removes the feed transactions, import information and event row.
 * Warnings from the unapprove check are thrown only after the scope completes. Two static helpers
 * hand receive-money and spend-money events to RunNewStack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Transactions;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.Accounting.EventManagement.CashPaymentService;
using VALNEVIK.Huxley.Services.Accounting.EventManagement.CashReceiptService;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;


namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        #region Create Cash Payment services

        /// <summary>
        /// Builds the event and hands it to SpendMoneyContainerService.ProcessContainer, which
        /// fills the ref variables. Only the business event id and identifier go back in the
        /// response, keyed by the feed transaction id; the returned hash and key are not used.
        /// </summary>
        private BankFeedAllocationResponse CreateCashPaymentEvent(IBankTransactionAllocationLine allocationLine,
                                                                Dictionary<int, ITaxCode> taxCodes)
        {
            int? businessEventId = null;
            string eventIdentifier = string.Empty;
            Guid? eventHash = null;
            Guid eventKey = new Guid();
            SpendMoneyContainerService.ProcessContainer(new SpendMoneyContainer() { CashPaymentEvent = BuildCashPaymentEvent(allocationLine, taxCodes) }, ref businessEventId, ref eventIdentifier, ref eventHash, ref eventKey);
            return new BankFeedAllocationResponse() { BankFeedTransactionId = allocationLine.BankFeedTransactionId, BusinessEventId = businessEventId, EventIdentifier = eventIdentifier };
        }

        /// <summary>
        /// Every line's TaxCodeId must be a key in taxCodes, or the dictionary indexer throws
        /// KeyNotFoundException. lineIndex lines up with the event lines because ToCashPaymentEvent
        /// added them from the same JournalLines sequence in the same order. For example, three
        /// journal lines get SetTax calls at indexes 0, 1 and 2.
        /// </summary>
        private ICashPaymentEvent BuildCashPaymentEvent(IBankTransactionAllocationLine allocationLine,
                                                        Dictionary<int, ITaxCode> taxCodes)
        {
            ICashPaymentEvent cashPaymentEvent = ToCashPaymentEvent(allocationLine);
            int lineIndex = 0;
            foreach (var line in allocationLine.JournalLines)
            {
                var taxCode = taxCodes[line.TaxCodeId];
                // A null line amount is passed to SetTax as 0.
                CashPaymentService.SetTax(cashPaymentEvent, lineIndex, taxCode, line.Amount.GetValueOrDefault(), null);
                lineIndex++;
            }
            return cashPaymentEvent;
        }

        /// <summary>
        /// Copies the allocation header onto a new CashPaymentEvent and adds one event line per
        /// journal line, with tax left for BuildCashPaymentEvent to set by index.
        /// </summary>
        private ICashPaymentEvent ToCashPaymentEvent(IBankTransactionAllocationLine transactionLine)
        {
            CashPaymentEvent paymentEvent = new CashPaymentEvent();
            paymentEvent.AccountId = transactionLine.BankAccountId;
            paymentEvent.DateOccurred = transactionLine.DateOccurred;
            paymentEvent.CardId = transactionLine.CardId;
            paymentEvent.TaxablePaymentsReporting = transactionLine.IsReportable;
            paymentEvent.Memo = transactionLine.Memo;
            paymentEvent.Lines.AddRange(transactionLine.JournalLines.Select(journalLine => new CashPaymentEventLine
            {
                AccountId = journalLine.AccountId,
                Amount = journalLine.Amount,
                Description = journalLine.Description,
                JobId = journalLine.JobId,
                UnitCount = journalLine.UnitCount
            }));
            // Flags the event as entered tax-inclusive and records CommandCenterWindowId as the
            // screen that created it.
            paymentEvent.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen] = new PropertyObject(true);
            paymentEvent.Properties[EventPropertyKeys.CreatedByScreen] = new PropertyObject(CommandCenterWindowId);
            return paymentEvent;
        }

        #endregion

        #region BankFeed service

        /// <summary>
        /// Opens an adapter context on the company file connection for this one query and disposes
        /// it when the method returns.
        /// </summary>
        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLineByJournalLineIds(int[] journalLineIds)
        {
            var repo = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
            using (var context = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                return repo.GetBankFeedJournalLineByJournalLineIds(context, journalLineIds);
            }
        }

        /// <summary>
        /// Same pattern as above, but selects journal lines by the feed transaction ids they were
        /// matched to.
        /// </summary>
        public IEnumerable<IBankFeedJournalLine> GetBankFeedJournalLineByBankFeedTransactionIds(int[] bankFeedTransactionIds)
        {
            var repo = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
            using (var context = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                return repo.GetBankFeedJournalLinesByBankFeedTransactionIds(context, bankFeedTransactionIds);
            }
        }

        /// <summary>
        /// Either the whole deletion succeeds or, on any thrown error, the scope is left
        /// incomplete. The one exception is the unapprove warnings, which are raised after
        /// completion.
        /// </summary>
        public void DeleteImportInformationAndTransactions(int bankFeedEventId)
        {
            // Starts empty so the check at the end is false when the event has no transactions or
            // no matched journal lines.
            IList<IValidationResult> relatedTransactionReversalValidationResults = new List<IValidationResult>();
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection)) 
            {
                using (var context = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
                {
                    var repo = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
                    // An unknown event id fails at once with an error-severity validation
                    // exception.
                    if (!repo.CheckBankFeedEventIsExist(context, bankFeedEventId) )
                    {
                        throw new HuxleyValidationException(new ValidationResult(ValidationCodes.BankFeedsEventIdNotExists, Severity.Error) { Severity = Severity.Error });
                    }
                    var bankFeedTransactions = repo.GetBankFeedImportTransactionIdAndDateByBankFeedEventId(context, bankFeedEventId).ToList();
                    // With no imported transactions, there is nothing to validate or reverse, so
                    // control drops straight to deleting the import information and the event.
                    if (bankFeedTransactions.Count > 0 )
                    {
                        var preferences = (IIntCompanyPreferences)CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile).GetPreferences();
                        // Without period locking the lock date is null. Every date comparison
                        // against null is then false, so no date can fail.
                        DateTime? lockDate = preferences.LockPeriods ? preferences.LockDate : null;
                        HandleValidationResults(ValidateTransactionDates(bankFeedTransactions.Select(x => x.Date), lockDate));
                        // The cast exposes RecordId, the feed transaction id used to find the
                        // journal lines matched to these transactions.
                        var bankFeedJournalLines = repo.GetBankFeedJournalLinesByBankFeedTransactionIds(context,bankFeedTransactions.Select(x => ((BankFeedTransactionEntity)x).RecordId).ToArray()).ToList();
                        if (bankFeedJournalLines.Count > 0 )
                        {
                            // Each journal is checked by its posted date, falling back to its
                            // occurred date. The call to .Value throws if both are null.
                            HandleValidationResults(
                                ValidateTransactionDates(
                                    bankFeedJournalLines.Select(
                                        x =>
                                            (x.JournalLine.JournalParent.DatePosted == null
                                                ? x.JournalLine.JournalParent.DateOccurred
                                                : x.JournalLine.JournalParent.DatePosted).Value),
                                    lockDate));
                            // These results are kept rather than thrown here, and are raised as
                            // warnings after the deletion has been committed.
                            relatedTransactionReversalValidationResults = ValidateUnapproveTransactionForDeleteImportTransaction(context,bankFeedJournalLines).ValidationResults;
                            UnapproveBankFeedTransaction(context,bankFeedJournalLines,bankFeedTransactions, true);
                            // Only journals tied to a business event with matching type CreateBusinessEvent
                            // or AutoCreateEventMatching are reversed or deleted. Other matches are just
                            // unapproved.
                            foreach (var journalLine in bankFeedJournalLines.Where(x=>x.JournalLine.JournalParent.BusinessEventId != null && (x.MatchingType == (int)BankFeedMatchingType.CreateBusinessEvent || x.MatchingType == (int)BankFeedMatchingType.AutoCreateEventMatching)))
                            {
                                // Declared dynamic so the generic ProcessBusinessEvent call is
                                // bound at run time, with T inferred from the concrete service's
                                // IEventService<T>.
                                dynamic service = null;
                                switch (journalLine.JournalLine.JournalParent.JournalType)
                                {
                                    case SourceJournalType.SaleJournalType:
                                        service = CompanyFile.Application.CreateService<ISaleEventService>(CompanyFile);
                                        break;
                                    case SourceJournalType.PurchaseJournalType:
                                        service = CompanyFile.Application.CreateService<IPurchaseEventService>(CompanyFile);
                                        break;
                                    // Cash payment journals hold both spend-money events and bill
                                    // payments, so the business event type picks the service.
                                    case SourceJournalType.CashPaymentJournal:
                                        if (((JournalTransactionEntity)journalLine.JournalLine.JournalParent).BusinessEvent.Type == BusinessEventType.CashPayment )
                                        {
                                            service = CompanyFile.Application.CreateService<ICashPaymentService>(CompanyFile);
                                        }
                                        else
                                        {
                                            service = CompanyFile.Application.CreateService<IPayBillEventService>(CompanyFile);
                                        }
                                        break;
                                    // Likewise, receipts journals hold both receive-money events
                                    // and customer payments.
                                    case SourceJournalType.CashReceiptsJournal:
                                        if (((JournalTransactionEntity)journalLine.JournalLine.JournalParent).BusinessEvent.Type == BusinessEventType.CashReceipt )
                                        {
                                            service = CompanyFile.Application.CreateService<ICashReceiptService>(CompanyFile);
                                        }
                                        else
                                        {
                                            service = CompanyFile.Application.CreateService<IReceivePaymentEventService>(CompanyFile);
                                        }
                                        break;
                                    // General, transfer and time billing journals leave service
                                    // null, so their events are neither reversed nor deleted.
                                    case SourceJournalType.GeneralJournal:
                                        break;
                                    case SourceJournalType.BankTransferJournal:
                                        break;
                                    case SourceJournalType.TimeBilling:
                                        break;
                                }
                                // Cash payment journals take the reversal numbering sequence;
                                // every other type takes the next ordinary event id.
                                if( service != null )
                                    ProcessBusinessEvent(service, journalLine.JournalLine.JournalParent.BusinessEventId.Value, preferences.ChangeableTransactions,
                                        journalLine.JournalLine.JournalParent.JournalType == SourceJournalType.CashPaymentJournal ? service.GetNextReversalEventId() : service.GetNextEventId());
                            }
                        }
                        // Commits the unapprove and event changes on the context before the feed
                        // transaction rows are removed.
                        context.Commit();
                        repo.DeleteBankFeedTransactions(context,bankFeedEventId);
                    }
                    // Runs whether or not the event had transactions, so an empty import is still
                    // cleaned up.
                    repo.DeleteBankFeedImportInformation(context, bankFeedEventId);
                    repo.DeleteBankFeedEvent(context, bankFeedEventId);
                    context.Commit();
                }
                scope.Complete();
            }
            // Severity is downgraded to warning on each result before throwing, so the caller
            // learns of them although the import is already gone.
            if (relatedTransactionReversalValidationResults.Count > 0)
            {
                relatedTransactionReversalValidationResults.ForEach(x => x.Severity = Severity.Warning);
                throw new HuxleyValidationException(relatedTransactionReversalValidationResults);
            }
        }

        /// <summary>
        /// When transactions cannot be changed, a reversal is inserted instead of editing history.
        /// Its memo is built from Languages.ReversalMemoText with the original event id and its
        /// short date in the company culture, and it takes nextEventId. Otherwise the event is
        /// deleted, and failed deletion results are thrown only if they contain an error.
        /// </summary>
        private void ProcessBusinessEvent<T>(IEventService<T> service, int businessEventId, bool changeableTransactions,
                                         string nextEventId)
        where T : class, IBaseTransferEvent
        {
            if (!changeableTransactions)
            {
                var oldItem = service.GetItemById(businessEventId);
                var reversalItem = service.GetReversal(oldItem);
                reversalItem.Memo = string.Format(Languages.ReversalMemoText, oldItem.EventId,
                LocalisationHelper.GetFormattedDateShort(oldItem.DateOccurred, CompanyFile.Culture.CultureInfo));
                reversalItem.EventId = nextEventId;
                service.InsertItem(reversalItem);
            }
            else
            {
                if (!service.DeleteItem(businessEventId, out var validationResults)) {
                    HandleValidationResults(validationResults);
                }
            }
        }

        /// <summary>
        /// Materialises dates once, then adds a single error if any date is earlier than the lock
        /// date. A date one day before the lock date yields one result. A null lock date or an
        /// empty sequence yields an empty list.
        /// </summary>
        private static IEnumerable<IValidationResult> ValidateTransactionDates(IEnumerable<DateTime> dates, DateTime? lockDate)
        {
            var validationResults = new List<IValidationResult>();
            dates = dates.ToList();
            if (dates.Any(x => x < lockDate))
                validationResults.Add(new ValidationResult(ValidationCodes.BankFeedsDateLocked, Severity.Error){Severity = Severity.Error});
            return validationResults;
        }

        /// <summary>
        /// Null or error-free results pass silently. If any result is an error, all results,
        /// warnings included, go into the thrown exception.
        /// </summary>
        private static void HandleValidationResults(IEnumerable<IValidationResult> validationResults)
        {
            if (validationResults != null)
            {
                validationResults = validationResults.ToList();
                if (validationResults.Any(x => x.Severity == Severity.Error))
                {
                    throw new HuxleyValidationException(validationResults);
                }
            }
        }

        #endregion

        #region Run cash service in new stack

        /// <summary>
        /// Passes the receipt event to RunNewStack.Execute under the service method name and
        /// returns its typed result.
        /// </summary>
        public static ReceiveMoneyProcessReturn  RunInNewStack(ICompanyFile companyFile, ICashReceiptEvent cashReceiptEvent)
        {
            return RunNewStack.Execute<ReceiveMoneyProcessReturn>("InvokeReceiveMoneyService", companyFile, cashReceiptEvent, true);
        }

        /// <summary>
        /// Spend-money counterpart of the overload above, routed to the spend money service by
        /// name.
        /// </summary>
        public static SpendMoneyProcessReturn RunInNewStack(ICompanyFile companyFile, ICashPaymentEvent cashPaymentEvent)
        {
            return RunNewStack.Execute<SpendMoneyProcessReturn>("InvokeSpendMoneyService", companyFile, cashPaymentEvent, true);
        }

        #endregion
    }
}

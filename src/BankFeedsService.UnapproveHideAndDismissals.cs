/*
 * Unapproves matched bank feed transactions, hides and unhides them, stores transaction notes, and
 * records and filters dismissed record and category suggestions. It also fills the purchase
 * discount lookup fields that this service reads elsewhere. Both public unapprove paths run inside
 * a HuxleyTransactionScope plus an adapter context and hand their lines to the shared
 * UnapproveBankFeedTransaction step. That step only stages changes and emits events, so each
 * caller must commit the context and complete the scope itself. The note and dismissal writes use
 * an adapter context alone, with no transaction scope.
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
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.General;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        /// <summary>
        /// Fills the two discount lookup fields from the request's payment lines and rejects the
        /// request when neither lookup finds anything.
        /// </summary>
        private void InitPurchaseDiscountLookup(BankFeedsResultModel.BankTransactionPaymentRequest request)
        {
            // Only positive ids are sent; a line with SourceEventId 0 counts as having no bill
            // event. This query stays lazy until the presentation service enumerates it.
            var billEventIds = request
                .PaymentLines
                .Where(line => line.SourceEventId > 0)
                .Select(line => line.SourceEventId);

            var orderEventIds = request
                .PaymentLines
                .Where(line => line.SourceOrderId > 0)
                .Select(line => line.SourceOrderId);

            // ToDictionary throws if the service returns two entries with the same Id, so each
            // discount id must come back once.
            _purchaseDiscountLookupBillLines = PresentationPurchasesService
                .GetPurchaseEventDiscountByIds(billEventIds)
                .ToDictionary(s => s.Id, s => s);

            _purchaseDiscountLookupOrderLines = PresentationPurchasesService
                .GetPurchaseOrderDiscountByIds(orderEventIds)
                .ToDictionary(s => s.Id, s => s);

            // One non-empty lookup is enough to pass. If bill discounts are found but no order
            // discounts, the request still continues.
            if (_purchaseDiscountLookupBillLines.Keys.IsEmpty() &&
                _purchaseDiscountLookupOrderLines.Keys.IsEmpty())
            {
                // The error is attached to BankFeedTransactionId, not to a payment line, so the
                // caller sees it against the whole transaction.
                throw new HuxleyValidationException(new List<IValidationResult>
                {
                    new ValidationResult
                    {
                        PropertyName = nameof(request.BankFeedTransactionId),
                        Severity = Severity.Error,
                        Code = ValidationCodes.TheSelectedDiscountDoesNotExist
                    }
                }, "Unable to find discounts");
            }
        }
        
        /// <summary>
        /// Unapproves every bank feed transaction that is linked to any of the given journal lines.
        /// Unlike UnapproveTransaction, it runs no reconciliation check first.
        /// </summary>
        public void UnapproveTransactionByJournalLineIds(int[] journalLineIds) {
            var bankFeedsRepository = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
            // The scope and the adapter context both wrap the read and the writes, so the lookups
            // and the unapprove share one transaction.
            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
                {
                    var bankFeedJournalLines = bankFeedsRepository
                        .GetBankFeedJournalLineByJournalLineIds(ctx, journalLineIds)
                        .ToArray();
                    // When no journal line is linked to a bank feed, nothing is committed. The
                    // scope still completes, and the call ends quietly without throwing.
                    if (bankFeedJournalLines.Any())
                    {
                        // If several given journal lines belong to one transaction, its id appears
                        // more than once here. The ids are passed on exactly as found.
                        var bankFeedTransactionIds = bankFeedJournalLines.Select(bfl => bfl.BankFeedTransactionId).ToArray();
                        var bankFeedJournalLinesFull = bankFeedsRepository
                            .GetBankFeedJournalLinesByBankFeedTransactionIds(ctx, bankFeedTransactionIds);

                        UnapproveBankFeedTransaction(ctx, bankFeedJournalLinesFull);

                        ctx.Commit();
                    }

                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Public unapprove entry point. It validates the given links against reconciled journal
        /// lines and throws before any write if validation reports problems.
        /// </summary>
        public void UnapproveTransaction(IEnumerable<IBankFeedJournalLine> bankFeedJournalLines)
        {
            if (bankFeedJournalLines == null) throw new ArgumentNullException(nameof(bankFeedJournalLines));

            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
                {
                    var validationResult = ValidateUnapproveTransaction(ctx, bankFeedJournalLines);

                    // Any validation result at all blocks the unapprove. The results are not
                    // filtered by severity here.
                    if (validationResult.ValidationResults.Count > 0)
                    {
                        throw new HuxleyValidationException(validationResult.ValidationResults);
                    }

                    // Commit and Complete run only after the unapprove succeeds. An exception on
                    // the way leaves the scope incomplete and the context uncommitted.
                    UnapproveBankFeedTransaction(ctx, bankFeedJournalLines);

                    ctx.Commit();
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Shared unapprove step. It deletes the journal line links, sets the transactions back to
        /// New, marks the journal lines as not cleared for reconciliation, and emits unapprove
        /// events. It never commits; the caller owns the context.
        /// </summary>
        private void UnapproveBankFeedTransaction(
            IAdapterContext context,
            IEnumerable<IBankFeedJournalLine> bankFeedJournalLines,
            IEnumerable<ISAPIBankFeedTransaction> bankFeedTransactionsPreUnapprove = null,
            bool isForDeleteImports = false
        )
        {
            // The input is materialised once because it is enumerated four times below. An empty
            // input returns early, so no repository call is made and no event is emitted.
            var bankFeedJournalLinesWithKeys = bankFeedJournalLines.ToList();
            if (bankFeedJournalLinesWithKeys.Count < 1)
            {
                return;
            }

            var bankFeedsRepository = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
            var journalRepository = _repositoryFactoryManager.CreateRepository<IJournalRepository>();

            // The transaction snapshot is read before the links are deleted, so the events
            // describe the state before the unapprove. Callers that pass their own snapshot skip
            // this read.
            if (bankFeedTransactionsPreUnapprove == null)
            {
                bankFeedTransactionsPreUnapprove = bankFeedsRepository
                    .GetBankFeedTransactionsOnlyWithDateByJournalLine(context, bankFeedJournalLinesWithKeys.Select(a => a.BankFeedTransactionId).ToArray());
            }

            bankFeedsRepository.DeleteBankFeedJournalLines(context, bankFeedJournalLinesWithKeys);
            bankFeedsRepository.UpdateBankFeedTransactionLinesStatus(
                context,
                bankFeedJournalLinesWithKeys.Select(a => a.BankFeedTransactionId).ToArray(),
                FeedTransactionStatus.New);

            // The journal lines themselves are kept. Only their cleared-for-reconciliation flag is
            // reset, so they drop out of the cleared set.
            journalRepository.ClearedForReconciliation(
                context,
                bankFeedJournalLinesWithKeys.Select(a => a.JournalLineId).ToArray(),
                isCleared: false);

            EmitBankFeedUnapproveEvents(CompanyFile, bankFeedJournalLinesWithKeys, bankFeedTransactionsPreUnapprove, isForDeleteImports);
        }

        /// <summary>
        /// Asks the journal repository which of the linked journal lines are reconciled, then
        /// passes them to the shared core check.
        /// </summary>
        private ApproveTransactionValidationResult ValidateUnapproveTransaction(
            IAdapterContext context,
            IEnumerable<IBankFeedJournalLine> bankFeedJournalLines
        )
        {
            var reconciledJournalLines = _repositoryFactoryManager.CreateRepository<IJournalRepository>()
                .GetReconciledJournalLines(context, bankFeedJournalLines.Select(x => x.JournalLineId).ToArray());

            return ValidateUnapproveTransactionCore(reconciledJournalLines, bankFeedJournalLines);
        }

        /// <summary>
        /// Variant for deleting imports. It finds reconciled lines in memory from the
        /// already-loaded JournalLine navigation instead of querying again.
        /// </summary>
        private ApproveTransactionValidationResult ValidateUnapproveTransactionForDeleteImportTransaction(
            IAdapterContext context,
            IEnumerable<IBankFeedJournalLine> bankFeedJournalLines
        )
        {
            // A line counts only when it has a reconciled date, its parent has a business event,
            // and that parent's status is Completed. The parent must be a
            // JournalTransactionEntity, otherwise the cast throws InvalidCastException.
            IEnumerable<IJournalLine> reconciledJournalLines = bankFeedJournalLines
                .Where(x => x.JournalLine.ReconciledDate.HasValue &&
                            x.JournalLine.JournalParent.BusinessEventId.HasValue &&
                            (((JournalTransactionEntity)x.JournalLine.JournalParent).Status == BusinessEventStatus.Completed))
                .Select(x => x.JournalLine)
                .ToList();

            return ValidateUnapproveTransactionCore(reconciledJournalLines, bankFeedJournalLines);
        }

        /// <summary>
        /// Sets the given transactions to Hidden and emits hide events.
        /// </summary>
        public void HideTransactions(IEnumerable<int> bankFeedTransactionIds)
        {
            if (bankFeedTransactionIds == null) throw new ArgumentNullException(nameof(bankFeedTransactionIds));

            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
                {
                    // The ids are materialised once so that the status update and the event read
                    // see the same set. An empty set still reaches the repository.
                    var bankFeedTransactionIdsArray = bankFeedTransactionIds.ToArray();
                    var repo = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
                    repo.UpdateBankFeedTransactionLinesStatus(ctx, bankFeedTransactionIdsArray, FeedTransactionStatus.Hidden);
                    // Transactions are read after the update in the same context, so the events
                    // carry the Hidden status.
                    EmitBankFeedHideEvents(CompanyFile, repo.GetBankFeedTransactions(ctx, bankFeedTransactionIdsArray));
                    ctx.Commit();
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Mirror of HideTransactions. Unhidden transactions return to New, the same status that
        /// unapprove sets, not to any earlier status.
        /// </summary>
        public void UnhideTransactions(IEnumerable<int> bankFeedTransactionIds)
        {
            if (bankFeedTransactionIds == null) throw new ArgumentNullException(nameof(bankFeedTransactionIds));

            using (var scope = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
                {
                    var bankFeedTransactionIdsArray = bankFeedTransactionIds.ToArray();
                    var repo = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
                    repo.UpdateBankFeedTransactionLinesStatus(ctx, bankFeedTransactionIdsArray, FeedTransactionStatus.New);
                    EmitBankFeedUnHideEvents(CompanyFile, repo.GetBankFeedTransactions(ctx, bankFeedTransactionIdsArray));
                    ctx.Commit();
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Writes the note with a single commit and no transaction scope. The id and the note are
        /// passed to the repository without checks.
        /// </summary>
        public void UpdateBankFeedsTransactionNote(int bankFeedTransactionId, string note)
        {
            using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>().UpdateBankFeedTransactionNote(ctx, bankFeedTransactionId, note);
                ctx.Commit();
            }
        }

        /// <summary>
        /// Validates every dismissal pair before writing. One null or non-positive pair rejects the
        /// whole batch, and nothing is stored.
        /// </summary>
        public void DismissRecordSuggestions(IEnumerable<IBankFeedRecordSuggestionDismissalPair> dismissals)
        {
            if (dismissals == null) throw new ArgumentNullException(nameof(dismissals));

            // Copied into a list so the caller's sequence is enumerated only once, both for
            // validation and for the write.
            var pairs = dismissals.ToList();
            if (pairs.Count == 0)
            {
                throw new ArgumentException("At least one dismissal pair is required.", nameof(dismissals));
            }

            foreach (var pair in pairs)
            {
                if (pair == null) throw new ArgumentException("Dismissal pair cannot be null.", nameof(dismissals));
                if (pair.BankFeedTransactionId <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(dismissals), "BankFeedTransactionId must be greater than zero.");
                }
                if (pair.BusinessEventId <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(dismissals), "BusinessEventId must be greater than zero.");
                }
            }

            // All pairs go to the repository in one call, inside one context and one commit.
            using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                _repositoryFactoryManager
                    .CreateRepository<IBankFeedsRepository>()
                    .UpsertRecordSuggestionDismissals(ctx, pairs);
                ctx.Commit();
            }
        }

        /// <summary>
        /// Records a dismissal of a category suggestion for a single IBFT.
        /// </summary>
        /// <param name="dismissal">
        /// The IBFT row, the suggested account id, and the source that was dismissed (rule/heuristic).
        /// </param>
        public void DismissCategorySuggestion(IBankFeedCategorySuggestionDismissalPair dismissal)
        {
            if (dismissal == null)
            {
                throw new ArgumentNullException(nameof(dismissal));
            }

            if (dismissal.BankFeedTransactionId <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(dismissal.BankFeedTransactionId),
                    dismissal.BankFeedTransactionId,
                    "BankFeedTransactionId must be greater than zero.");
            }

            if (dismissal.AccountId <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(dismissal.AccountId),
                    dismissal.AccountId,
                    "AccountId must be greater than zero.");
            }

            // The source of the dismissal is not validated here. Only the two ids are
            // range-checked before the write.
            using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                _repositoryFactoryManager
                    .CreateRepository<IBankFeedsRepository>()
                    .UpsertCategorySuggestionDismissal(ctx, dismissal);
                ctx.Commit();
            }
        }

        /// <summary>
        /// Returns category suggestion dismissals for the specified IBFTs.
        /// An empty collection is returned when no IBFT ids are given.
        /// </summary>
        /// <param name="bankFeedTransactionIds">The IBFT ids to look up.</param>
        /// <returns>The stored dismissals for <paramref name="bankFeedTransactionIds"/>.</returns>
        public IEnumerable<IBankFeedCategorySuggestionDismissalPair> GetCategorySuggestionDismissals(
            IEnumerable<int> bankFeedTransactionIds)
        {
            if (bankFeedTransactionIds == null)
            {
                throw new ArgumentNullException(nameof(bankFeedTransactionIds));
            }

            // Materialised once so the caller's sequence is not enumerated twice. It is passed as
            // a list to the repository.
            var ids = bankFeedTransactionIds.ToList();
            if (ids.Count == 0)
            {
                return new List<IBankFeedCategorySuggestionDismissalPair>();
            }

            using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                return _repositoryFactoryManager
                    .CreateRepository<IBankFeedsRepository>()
                    .GetCategorySuggestionDismissals(ctx, ids);
            }
        }

        /// <summary>
        /// Filters matched business-event suggestions against stored dismissal pairs.
        ///
        /// Contract:
        /// - Each input item is a matched business-event suggestion; any matched event
        ///   item without matching dismissal is retained.
        /// - Items with matching pair in storage are excluded from the output.
        /// - If filter is disabled, <paramref name="candidates"/> is returned as-is.
        /// - If candidates contains no entries, an empty list is returned.
        ///
        /// Performance:
        /// - pairs are keyed on a combined long key for constant-time comparisons.
        /// - one repository call is made only when filtering is enabled and candidates are present.
        ///
        /// </summary>
        /// <param name="candidates">The matched suggestions to filter.</param>
        /// <returns>The matched suggestions that are not stored as dismissals.</returns>
        public IEnumerable<IBankFeedRecordSuggestionDismissalPair> FilterRecordDismissals(
            IEnumerable<IBankFeedRecordSuggestionDismissalPair> candidates)
        {
            if (candidates == null) throw new ArgumentNullException(nameof(candidates));

            // An input that already implements IList is used directly, not copied. When filtering
            // is disabled, the caller gets back that same list instance.
            var candidateList = candidates as IList<IBankFeedRecordSuggestionDismissalPair>
                                ?? candidates.ToList();
            if (candidateList.Count == 0)
            {
                return new List<IBankFeedRecordSuggestionDismissalPair>();
            }

            if (!IsRecordSuggestionDismissalFilterEnabled())
            {
                return candidateList;
            }

            // Null candidates are left out of the lookup ids, but they are still kept in the
            // output below. Distinct avoids sending the same transaction id more than once.
            var bankFeedTransactionIds = candidateList
                .Where(candidate => candidate != null)
                .Select(candidate => candidate.BankFeedTransactionId)
                .Distinct()
                .ToList();

            IList<IBankFeedRecordSuggestionDismissalPair> dismissals;
            // The context is disposed before filtering, so the dismissals must be fully loaded by
            // the repository call.
            using (var ctx = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                dismissals = _repositoryFactoryManager
                    .CreateRepository<IBankFeedsRepository>()
                    .GetRecordSuggestionDismissals(ctx, bankFeedTransactionIds);
            }

            if (dismissals == null || dismissals.Count == 0)
            {
                return candidateList;
            }

            // Each stored dismissal becomes one packed long key, so each membership test is a hash
            // lookup instead of a scan over the dismissals.
            var dismissedLookup = new HashSet<long>();
            foreach (var dismissal in dismissals)
            {
                if (dismissal == null)
                {
                    continue;
                }

                dismissedLookup.Add(RecordDismissalPairKey(dismissal.BankFeedTransactionId, dismissal.BusinessEventId));
            }

            // Candidate order is kept. Candidates appear in the result in their input order, with
            // dismissed pairs removed.
            var filtered = new List<IBankFeedRecordSuggestionDismissalPair>(candidateList.Count);
            foreach (var candidate in candidateList)
            {
                if (candidate == null ||
                    !dismissedLookup.Contains(RecordDismissalPairKey(candidate.BankFeedTransactionId, candidate.BusinessEventId)))
                {
                    filtered.Add(candidate);
                }
            }

            return filtered;
        }

        /// <summary>
        /// Any exception while reading settings counts as disabled. A configuration failure then
        /// returns candidates unfiltered instead of failing the request.
        /// </summary>
        private bool IsRecordSuggestionDismissalFilterEnabled()
        {
            try
            {
                var configurationSettings = CompanyFile?.Application?.ConfigurationSettings;
                return configurationSettings != null && configurationSettings.IsRecordSuggestionDismissalFilterEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Packs the two ids into one long. The transaction id fills the high 32 bits and the
        /// business event id the low 32. For example, (1, 2) gives 4294967296 + 2 = 4294967298.
        /// </summary>
        private static long RecordDismissalPairKey(int bankFeedTransactionId, int businessEventId)
        {
            // The uint cast stops sign extension. Without it, a negative business event id such as
            // -1 would set all 64 bits and wipe out the transaction id in the OR.
            return ((long)bankFeedTransactionId << 32) | (uint)businessEventId;
        }
    }
}

/*
 * Approves a bank feed transaction by matching it to journal lines inside a database transaction
 * scope, and validates such matches. ApproveBankTransaction rejects a null or malformed request,
 * then runs payment, line, adjustment and matching steps that share two lists: one of response
 * lines and one of journal lines to approve. The scope is completed only when every step succeeds.
 * ValidateApproveTransaction resolves business events to journal line ids and builds link
 * entities. It then strips any link that fails a check and records one error per failure, leaving
 * only approvable links.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.API.Services.BankFeeds.BankFeedConstants;
using VALNEVIK.Huxley.BusinessLayer.Framework;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.Services.API;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    public partial class BankFeedsService : Service, ISAPIBankFeedsService
    {
        #region Validation Methods

        /// <summary>
        /// Removes unresolved lines from the caller's bankFeedApproveJournalLines list, so the
        /// caller sees the shortened list afterwards. The result carries both the errors and the
        /// link entities that survive every check.
        /// </summary>
        private ApproveTransactionValidationResult ValidateApproveTransaction(IAdapterContext context, int accountId, IList<IBankFeedApproveJournalLine> bankFeedApproveJournalLines, IEnumerable<ISAPIBankFeedTransaction> bankFeedTransactions)
        {
            var validationResult = new ApproveTransactionValidationResult();
            // Only lines that have a business event but no journal line id yet are resolved here.
            // Lines that already carry an id skip the lookup.
            var jnlLinesWithBusinessEvent = bankFeedApproveJournalLines.Where(a => a.JournalLineId == null && a.BusinessEventId.HasValue).ToList();
            if (jnlLinesWithBusinessEvent.Count > 0)
            {
                var businessEventApiData = new List<Tuple<int, bool>>();
                foreach (var jnlLine in jnlLinesWithBusinessEvent)
                {
                    // The journal line sought is on the opposite side to the bank transaction,
                    // which matches the sign rule in IsBankFeedTransactionValid. First throws if
                    // the line's BankFeedTransactionId is not among bankFeedTransactions.
                    bool isCredit = !bankFeedTransactions.First(a => a.Id == jnlLine.BankFeedTransactionId).IsCredit;
                    businessEventApiData.Add(new Tuple<int, bool>(jnlLine.BusinessEventId.Value, isCredit));
                }

                var businessEventIdWithJournalLineId = JournalRepository.GetJournalLinesByBusinessEventIds(context, accountId, businessEventApiData.ToArray());
                foreach (var jnlLine in jnlLinesWithBusinessEvent)
                {
                    int jnlLineId;
                    // A business event with no journal line returned keeps a null JournalLineId,
                    // so the next step reports it as missing.
                    if (businessEventIdWithJournalLineId.TryGetValue(jnlLine.BusinessEventId.Value, out jnlLineId))
                    {
                        jnlLine.JournalLineId = jnlLineId;
                    }
                }
            }

            var jnlLinesWithoutId = bankFeedApproveJournalLines.Where(a => a.JournalLineId == null).ToList();
            // Each line still lacking an id gets a JournalLineId error and is removed, so only
            // lines with ids reach the repository query below.
            for (int i = jnlLinesWithoutId.Count - 1; i >= 0; i--)
            {
                IBankFeedApproveJournalLine jnlLine = jnlLinesWithoutId[i];
                var missingJournalLineError = new ValidationResult((ValidationCodes)EnumValCodesBank.JournalLineId, Severity.Error) { BusinessObject = jnlLine, PropertyName = "JournalLineId", Severity = Severity.Error };
                validationResult.ValidationResults.Add(missingJournalLineError);
                bankFeedApproveJournalLines.Remove(jnlLine);
            }
            if (bankFeedApproveJournalLines.Count > 0)
            {
                // A requested id that is not returned here leaves JournalLine null on its entity,
                // which IsBankFeedTransactionValid later rejects.
                var validJournalLines = JournalRepository.GetActiveJournalLinesWithJournalTransaction(context, accountId, bankFeedApproveJournalLines.Select(a => a.JournalLineId.Value).ToArray());
                foreach (var jnlLine in bankFeedApproveJournalLines)
                {
                    var jnl = new BankFeedJournalLineEntity
                    {
                        BankFeedTransactionId = jnlLine.BankFeedTransactionId,
                        JournalLineId = jnlLine.JournalLineId.Value,
                        MatchingType = (int)jnlLine.MatchingType,
                        JournalLine = (JournalLineEntity)validJournalLines.FirstOrDefault(a => a.Id == jnlLine.JournalLineId)
                    };
                    validationResult.BankFeedJournalLine.Add(jnl);
                }

                // Any status other than New counts as already reconciled, and its
                // journal line, if one is left, is dropped with an error.
                var bankTransactionAlreadyReconciled = bankFeedTransactions.Where(a => a.FeedTransactionStatus != FeedTransactionStatus.New).ToList();
                if (bankTransactionAlreadyReconciled.Count > 0)
                {
                    foreach (var bankTran in bankTransactionAlreadyReconciled)
                    {
                        var bankFeedJournalLine = validationResult.BankFeedJournalLine.FirstOrDefault(a => a.BankFeedTransactionId == bankTran.Id);
                        var result = new ValidationResult((ValidationCodes)EnumValCodesBank.AlreadyReconciled, Severity.Error) { BusinessObject = bankFeedJournalLine, PropertyName = "BankFeedTransactionId", Severity = Severity.Error };
                        validationResult.ValidationResults.Add(result);
                        validationResult.BankFeedJournalLine.Remove(bankFeedJournalLine);
                    }
                }

                // Skipped when the reconciled check has already removed every link.
                if (validationResult.BankFeedJournalLine.Count > 0)
                {
                    // A journal line counts as cleared if it is flagged Cleared or has any
                    // ReconciledDate. This tests every fetched line, including ones whose link was
                    // already removed above.
                    var clearedJournalLine = validJournalLines.Where(a => a.Cleared || a.ReconciledDate != null).ToList();
                    if (clearedJournalLine.Count > 0)
                    {
                        foreach (var jnl in clearedJournalLine)
                        {
                            // Only the first link for a cleared journal line is removed. If its
                            // link was already dropped, the error's BusinessObject is null and
                            // nothing further is removed.
                            var bankFeedJournalLine = validationResult.BankFeedJournalLine.FirstOrDefault(a => a.JournalLineId == jnl.Id);
                            var result = new ValidationResult((ValidationCodes)EnumValCodesBank.JournalAlreadyCleared, Severity.Error) { BusinessObject = bankFeedJournalLine, PropertyName = "JournalLineId", Severity = Severity.Error };
                            validationResult.ValidationResults.Add(result);
                            validationResult.BankFeedJournalLine.Remove(bankFeedJournalLine);
                        }
                    }
                }

                if (validationResult.BankFeedJournalLine.Count > 0)
                {
                    // Grouping by bank transaction lets the amount check compare a transaction's
                    // total against all of its remaining journal lines at once.
                    var jnlLinesWithGroupBy = validationResult.BankFeedJournalLine.GroupBy(a => a.BankFeedTransactionId);
                    // ToDictionary throws if bankFeedTransactions holds two transactions with the
                    // same Id.
                    var bankFeedTransactionsDictionary = bankFeedTransactions.ToDictionary(a => a.Id, a => a);
                    foreach (var group in jnlLinesWithGroupBy)
                    {
                        ISAPIBankFeedTransaction bankFeedTransaction;
                        // A missing id leaves bankFeedTransaction null, and
                        // IsBankFeedTransactionValid reports that as not found.
                        bankFeedTransactionsDictionary.TryGetValue(group.Key, out bankFeedTransaction);

                        ValidationResult bankError;
                        if (!IsBankFeedTransactionValid(bankFeedTransaction, group, out bankError))
                        {
                            validationResult.ValidationResults.Add(bankError);
                            // The whole group is dropped, so a bank transaction keeps either all
                            // of its surviving links or none of them.
                            group.ForEach(jl => validationResult.BankFeedJournalLine.Remove(jl));
                        }
                    }
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Validation for Matching logic:
        /// - Cases: No BankTransaction; No Journal Line, Sum of Journal Line Total != Bank Transaction Amount
        /// </summary>
        private bool IsBankFeedTransactionValid(ISAPIBankFeedTransaction bankFeedTransaction, IGrouping<int, IBankFeedJournalLine> bankFeedJournalLinesGroup, out ValidationResult validationResult)
        {
            if (bankFeedTransaction == null) // No BankTransaction was created for the journal line
            {
                // Every group produced by GroupBy has at least one element, so First cannot fail
                // here.
                validationResult = new ValidationResult((ValidationCodes)EnumValCodesBank.BfrBankFeedTransactionNotFound, Severity.Error) { BusinessObject = bankFeedJournalLinesGroup.First(), PropertyName = "BankFeedTransactionId", Severity = Severity.Error };
                return false;
            }

            var journalLines = bankFeedJournalLinesGroup.Select(a => a.JournalLine).ToArray();
            foreach (var jnl in journalLines)
            {
                // Fails on the first null journal line, and the error's BusinessObject holds the
                // whole array rather than the single line.
                if (jnl == null) // jnl == null means jnl can not be found in database or it is not Credit/Debit jnl
                {
                    validationResult = new ValidationResult((ValidationCodes)EnumValCodesBank.JournalLineId, Severity.Error) { BusinessObject = journalLines, PropertyName = "JournalLineId", Severity = Severity.Error };
                    return false;
                }
            }
            
            var jnlLinesTotalAmount = CalculateJournalLineTotalAmount(journalLines);
            // Credits count as positive and debits as negative on both sides, so a match sums to
            // zero. Example: a bank credit of 100 gives +100, and debit lines of 60 and 40 give
            // -100, so the sum is 0 and the check passes. A single debit line of 90 gives +10,
            // which is reported as a mismatch.
            if ((GetBankTransactionAmount(bankFeedTransaction) + jnlLinesTotalAmount) != 0.00m)
            {
                validationResult = new ValidationResult((ValidationCodes)EnumValCodesBank.BfrBankFeedTransactionAmountMismatch, Severity.Error) { BusinessObject = journalLines, PropertyName = "JournalLineId", Severity = Severity.Error };
                return false;
            }

            validationResult = null;
            return true;
        }

        /// <summary>
        /// Returns 0 for an empty array. Amount.Value throws if any line's amount is null.
        /// </summary>
        private decimal CalculateJournalLineTotalAmount(IJournalLine[] journalLines)
        {
            decimal jnlLinesTotalAmount = 0.00m;

            foreach (IJournalLine line in journalLines)
            {
                jnlLinesTotalAmount += (line.IsCredit) ? line.Amount.Value : -line.Amount.Value;
            }
            return jnlLinesTotalAmount;
        }

        private decimal GetBankTransactionAmount(ISAPIBankFeedTransaction bankFeedTransaction)
        {
            return (!bankFeedTransaction.IsCredit) ? -bankFeedTransaction.Amount : bankFeedTransaction.Amount;
        }

        #endregion Validation Methods

        /// <summary>
        /// Passes the Unreconciled status as the filter and returns whatever ids the repository
        /// reports. The adapter context lives only for the call.
        /// </summary>
        public int[] HasBankTransactionApproved(int[] bankFeedAccountIds)
        {
            var repo = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();
            using (var context = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                return repo.HasBankTransaction(context, bankFeedAccountIds, FeedTransactionStatus.Unreconciled);
            }
        }

        public IBankTransactionApprovalResponse ApproveBankTransaction(IBankTransactionApprovalRequest request)
        {
            // Each of the three checks short-circuits the next. The error response echoes the
            // transaction id, which is null when the request itself is null.
            if (request == null || IsInvalidPaymentInfo(request) || IsInvalidAdjustments(request))
            {
                return new BankTransactionApprovalResponse
                {
                    JournalLines = new[] { new BankTransactionApprovalLine { BankFeedTransactionId = request?.BankFeedTransactionId } },
                    Error = new BankTransactionOperationError { Code = BankTransactionOperationErrorCode.UnknownValidationError }
                };
            }

            using (var transaction = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            {
                var journalLines = new List<IBankTransactionApprovalLine>();
                // Every step below appends to these two shared lists. journalLines becomes the
                // response, while toBeApprovedJournalLines feeds the final matching step.
                var toBeApprovedJournalLines = new List<IBankFeedApproveJournalLine>();

                // Process Payment Information
                var approveResult = 
                    ProcessPaymentInfo(request, journalLines, toBeApprovedJournalLines)
                    .Try(_ => ProcessBankTransactionLines(request, journalLines, toBeApprovedJournalLines))
                    .Try(_ => ProcessAdjustments(request, journalLines, toBeApprovedJournalLines))
                    .Try(_ => ApproveMatchingJournalLines(request, journalLines, toBeApprovedJournalLines));

                // Returning here skips Complete, so the scope is disposed without being completed.
                if (!approveResult.IsSuccess)
                {
                    return new BankTransactionApprovalResponse
                    {
                        JournalLines = new[] { new BankTransactionApprovalLine { BankFeedTransactionId = request.BankFeedTransactionId}},
                        Error = approveResult.Error
                    };
                }
                
                // Reached only after all four steps succeed, and before the scope is disposed by
                // the using block.
                transaction.Complete();

                return new BankTransactionApprovalResponse
                {
                    JournalLines = journalLines
                };
            }
        }

        private BusinessResult<Unit> ApproveMatchingJournalLines(IBankTransactionApprovalRequest request, IList<IBankTransactionApprovalLine> journalLines, IList<IBankFeedApproveJournalLine> toBeApprovedJournalLines)
        {
            // Nothing to approve means no unmatching and no approval calls.
            if (!toBeApprovedJournalLines.Any())
            {
                return BusinessResult.Success();
            }

            // Check if the Bank Transaction has been approved before or not. If it has then it unapprove it first
            UnmatchApprovedTransaction(request.BankFeedTransactionId, toBeApprovedJournalLines);

            // Approve Journal Lines
            var approvedJournalLines = ApproveTransaction(request.BankFeedAccountId.GetValueOrDefault(), toBeApprovedJournalLines, false);

            // Update the response with new journal line ids for Business Event transactions
            approvedJournalLines.ForEach(approvedLine =>
            {
                // Only the first response line with the same business event id receives the new
                // journal line id. Approved lines with no matching response line are ignored.
                var responseLine = journalLines.FirstOrDefault(res => res.BusinessEventId == approvedLine.JournalLine.JournalParent.BusinessEventId);
                if (responseLine != null)
                {
                    responseLine.JournalLineId = approvedLine.JournalLineId;
                }
            });

            return BusinessResult.Success();
        }
    }
}

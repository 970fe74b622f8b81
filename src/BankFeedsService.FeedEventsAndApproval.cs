/*
 * Turns a downloaded bank feed into stored balance events with their new transactions, and
 * approves feed transactions against journal entries. CreateFeedEvents collects every transaction
 * id in the feed, skips repeated ids and ids already stored, and builds one balance-statement
 * event per balance with its new transactions. It saves them in one adapter context and returns
 * the highest balance id with the new transaction dates. It also rebuilds the shared newFeedsInfo
 * count of new transactions per account. ApproveTransaction first lets ApproveForRule create money
 * transactions for rule-matched lines, then validates and records the remaining unapproved lines
 * inside one transaction scope.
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
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.API;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.BankFeedsResultModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.Collections;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    /// <summary>
    /// Represents a service for managing bank feeds.
    /// </summary>
    public partial class BankFeedsService : Service, ISAPIBankFeedsService, IBankFeedsService
    {
        internal BankFeedResult CreateFeedEvents(IEnumerable<ISAPIBankFeedAccount> accounts, IBankFeedsDataObject feedResult)
        {
            if (accounts == null)
            {
                throw new ArgumentNullException("accounts");
            }

            if (feedResult == null)
            {
                throw new ArgumentNullException("feedResult");
            }

            long? latestBalanceChunkId = null;
            // Reset on every call, so the counts filled by UpdateNewFeedInfo cover only this feed
            // result.
            newFeedsInfo = new Dictionary<int, int>();
            BankTransactionAggregator transactionAggregator = new BankTransactionAggregator();

            using (IAdapterContext adapterContext = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                IBankFeedsRepository repository = _repositoryFactoryManager.CreateRepository<IBankFeedsRepository>();

                // A null Balances or Transactions collection counts as empty, and ids keep their
                // feed order, which the duplicate handling below depends on.
                var allTranslatorTransactionIds = feedResult.Accounts.SelectMany(account => account.Balances?.SelectMany(balance => balance.Transactions?.Select(tx => tx.TranslatorTransactionId) ?? Enumerable.Empty<string>()) ?? Enumerable.Empty<string>()).ToArray();

                // Keeps every occurrence of an id after its first: for ids [A, B, A, A] the groups
                // are A(3) and B(1), giving [A, A].
                var duplicateTranslatorTransactionIds = allTranslatorTransactionIds.GroupBy(a => a).SelectMany(a => a.Skip(1)).ToList();

                // One repository lookup for all ids replaces a query per transaction; the result
                // is checked case-insensitively at the Contains call below.
                var existingTranslatorTransactionIds = repository.GetBankFeedTransactionByTranslatorTransactionIds(adapterContext, allTranslatorTransactionIds);

                var entityEvents = new List<ISAPIBankFeedEvent>();
                foreach (var feedAccount in feedResult.Accounts)
                {
                    if (feedAccount.Balances != null)
                    {
                        foreach (var balance in feedAccount.Balances)
                        {
                            // The feed account is matched to a linked account by
                            // TranslatorAccountId, ignoring case under the current culture. A
                            // missing match throws before AddBankFeedEventWithTransactions and
                            // Commit run.
                            var account = accounts.FirstOrDefault(a => string.Compare(a.TranslatorAccountId, feedAccount.TranslatorAccountId, StringComparison.CurrentCultureIgnoreCase) == 0);

                            if (account == null)
                            {
                                throw new InvalidOperationException("Account entity does not exist to create BankFeedEvent entity.");
                            }

                            // Every balance yields an event, even when none of its transactions
                            // turn out to be new.
                            var entity = repository.GetNewBankFeedEvent();
                            entity.Type = (int)FeedEventType.BalanceStatement;
                            entity.BankFeedAccountId = account.Id;
                            entity.TranslatorBalanceId = balance.TranslatorBalanceId;
                            entity.BalanceDate = balance.BalanceDate;
                            entity.BalanceAmount = balance.OpeningBalance;

                            if (balance.ClosingBalance != null)
                            {
                                // The closing balance is given in hundredths and cast to decimal
                                // before dividing, so the fraction survives: 12345 becomes 123.45.
                                // It stays unset when absent.
                                entity.ClosingBalanceAmount = (decimal)balance.ClosingBalance.Value / 100;
                            }

                            entity.AccruedCreditInterest = balance.AccruedCreditInterest;
                            entity.AccruedDebitInterest = balance.AccruedDebitInterest;

                            entityEvents.Add(entity);

                            // Tracks the largest balance id seen: ids 7, 12, 9 give 12. It stays
                            // null when no feed account has balances.
                            latestBalanceChunkId = Math.Max(balance.TranslatorBalanceId, latestBalanceChunkId ?? 0);

                            if (balance.Transactions != null)
                            {
                                foreach (var transaction in balance.Transactions)
                                {
                                    if (duplicateTranslatorTransactionIds.Count > 0)
                                    {
                                        // Each match consumes one entry, so for an id seen three
                                        // times the first two copies are skipped and only the last
                                        // reaches the existing-id check.
                                        var index = duplicateTranslatorTransactionIds.IndexOf(transaction.TranslatorTransactionId);
                                        if (index > -1)
                                        {
                                            duplicateTranslatorTransactionIds.RemoveAt(index);
                                            continue;
                                        }
                                    }

                                    // Transactions already stored under the same id are dropped
                                    // silently, so re-sending a feed adds no copies.
                                    if (!existingTranslatorTransactionIds.Contains(transaction.TranslatorTransactionId, StringComparer.OrdinalIgnoreCase))
                                    {
                                        var feedTransaction = repository.GetNewBankFeedTransaction();

                                        feedTransaction.TranslatorTransactionId = transaction.TranslatorTransactionId;
                                        feedTransaction.TransactionCode = transaction.TransactionCode;
                                        feedTransaction.Date = transaction.TransactionDate;
                                        // The amount is stored as a positive value in whole units
                                        // and the sign moves into IsCredit: -2500 becomes 25.00
                                        // with IsCredit false. A zero amount is also recorded as a
                                        // debit.
                                        feedTransaction.Amount = Math.Abs((decimal)transaction.Amount / 100);
                                        // positive amounts are credits, negative amounts are debits.
                                        feedTransaction.IsCredit = transaction.Amount > 0;
                                        feedTransaction.OtherParty = transaction.OtherParty;
                                        feedTransaction.Reference = transaction.Reference;
                                        feedTransaction.Analysis = transaction.Analysis;
                                        feedTransaction.Particulars = transaction.Particulars;
                                        feedTransaction.Description = transaction.Description;
                                        feedTransaction.TextField = transaction.TextField;
                                        // New transactions start uncategorised so they can later
                                        // be matched and approved.
                                        feedTransaction.FeedTransactionStatus = FeedTransactionStatus.NotCategorised;

                                        entity.AddBankFeedTransaction(feedTransaction);

                                        // The aggregator receives only the dates of transactions
                                        // that are actually added.
                                        transactionAggregator.AddUnmatchedTransaction(transaction.TransactionDate);

                                        // Counted per accounting account, not per feed account.
                                        UpdateNewFeedInfo(account);
                                    }
                                }
                            }
                        }
                    }
                }

                // All events and their attached transactions are written together and then
                // committed once.
                repository.AddBankFeedEventWithTransactions(adapterContext, entityEvents);

                adapterContext.Commit();
            }

            // The result carries the highest balance id (null if none) and the aggregated dates of
            // new transactions.
            return new BankFeedResult(latestBalanceChunkId, transactionAggregator);
        }

        /// <summary>
        /// Adds one to the count for the account's AccountId: three new transactions for account 5
        /// leave newFeedsInfo[5] at 3. Feed accounts with no AccountId are not counted.
        /// </summary>
        private void UpdateNewFeedInfo(ISAPIBankFeedAccount account)
        {
            if (account.AccountId.HasValue)
            {
                var accountId = account.AccountId.Value;
                if (newFeedsInfo.ContainsKey(accountId))
                {
                    newFeedsInfo[accountId] += 1;
                }
                else
                {
                    newFeedsInfo.Add(accountId, 1);
                }
            }
        }

        /// <summary>
        /// Approves a transaction in Live Services.
        /// </summary>
        /// <param name="accountId">The account id.</param>
        /// <param name="bankFeedApproveJournalLines">The list of bank feed transactions to be approved.</param>
        /// <param name="ignoreErrors">The flag that indicates whether to throw or ignore errors which occur during approval</param>
        /// <returns>The approved journal lines.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="bankFeedApproveJournalLines" /> is <see langword="null" />.</exception>
        public IEnumerable<IBankFeedJournalLine> ApproveTransaction(int accountId, IEnumerable<IBankFeedApproveJournalLine> bankFeedApproveJournalLines, bool ignoreErrors = false)
        {
            if (bankFeedApproveJournalLines == null)
            {
                throw new ArgumentNullException("bankFeedApproveJournalLines");
            }

            // The scope covers both the money transactions created for rules and the approval
            // writes. Complete is reached only if nothing throws.
            using (var ts = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection))
            using (var adapterContext = _repositoryFactoryManager.CreateAdapterContext(CompanyFile.Connection))
            {
                // Materialised once because ApproveForRule sets BusinessEventId and EventId on
                // these same objects, and the later queries must see those values.
                var bankFeedApprovalLines = bankFeedApproveJournalLines.ToList();

                List<IBankFeedApproveJournalLine> ignoredLines;
                ApproveForRule(adapterContext, accountId, bankFeedApprovalLines, ignoreErrors, out ignoredLines);

                // Pairs of feed transaction id and business event id, including events just
                // created by rules.
                var approvedBankTransactions = bankFeedApprovalLines
                                       .Where(a => a.BusinessEventId.HasValue)
                                       .Select(a => new Tuple<int, int>(a.BankFeedTransactionId, a.BusinessEventId.Value))
                                       .ToArray();

                // Lines already recorded as approved for these pairs. The returned list starts
                // with them.
                var bankFeedApprovedJournalLines = BankFeedsRepository.GetApprovedBankTransactionLines(adapterContext, accountId, approvedBankTransactions).ToList();

                // For lines on transactions 1, 2 and 3, where 1 is already approved and 2 was
                // ignored by ApproveForRule, only 3 goes on to validation.
                var alreadyApprovedIds = new HashSet<int>(bankFeedApprovedJournalLines.Select(x => x.BankFeedTransactionId));
                alreadyApprovedIds.UnionWith(ignoredLines.Select(x => x.BankFeedTransactionId));

                List<IBankFeedApproveJournalLine> bankFeedApproveJournalLinesList =
                    bankFeedApprovalLines
                    .Where(x => !alreadyApprovedIds.Contains(x.BankFeedTransactionId))
                    .ToList();
                // When nothing is left to approve, no validation or write happens and only the
                // already approved lines are returned.
                if (bankFeedApproveJournalLinesList.Count > 0)
                {
                    var bankFeedTransactions = BankFeedsRepository.GetBankFeedTransactions(adapterContext, bankFeedApproveJournalLinesList
                        .Select(a => a.BankFeedTransactionId).ToArray()).ToList();

                    var validationResult = ValidateApproveTransaction(adapterContext, accountId, bankFeedApproveJournalLinesList, bankFeedTransactions);

                    if (validationResult.ValidationResults.Count > 0)
                    {
                        // Any validation result aborts the whole approval, and the scope is left
                        // without Complete.
                        throw new HuxleyValidationException(validationResult.ValidationResults);
                    }

                    var journalRepository = _repositoryFactoryManager.CreateRepository<IJournalRepository>();

                    // Stores the validated journal links, marks their feed transactions approved
                    // and flags the linked journal lines as cleared for reconciliation.
                    BankFeedsRepository.AddBankFeedJournalLines(adapterContext, validationResult.BankFeedJournalLine);
                    BankFeedsRepository
                        .UpdateBankFeedTransactionLinesStatus(adapterContext, validationResult.BankFeedJournalLine
                            .Select(a => a.BankFeedTransactionId).ToArray(), FeedTransactionStatus.Approved);
                    journalRepository.ClearedForReconciliation(adapterContext, validationResult.BankFeedJournalLine.Select(a => a.JournalLineId).ToArray(), true);
                    adapterContext.Commit();

                    // Approval events are raised only after Commit has returned.
                    EmitBankFeedApproveEvents(CompanyFile, bankFeedTransactions, bankFeedApproveJournalLinesList);

                    // The new lines are reloaded by id with their journal line and journal
                    // transaction, then appended to the result.
                    var newBankFeedJournalLines = BankFeedsRepository.GetBankFeedJournalLinesWithJournalLineAndJournalTransaction(adapterContext, validationResult.BankFeedJournalLine.Select(a => a.Id).ToArray());
                    bankFeedApprovedJournalLines.AddRange(newBankFeedJournalLines);

                    EmitBankFeedsAutoMatchDataPlatformTelemetry(CompanyFile, newBankFeedJournalLines);
                }

                ts.Complete();

                return bankFeedApprovedJournalLines;
            }
        }

        private void ApproveForRule(IAdapterContext context, int accountId, IEnumerable<IBankFeedApproveJournalLine> bankFeedApproveJournalLines, bool ignoreErrors, out List<IBankFeedApproveJournalLine> ignoredLines)
        {
            // Set first so the out list is valid on every early return.
            ignoredLines = new List<IBankFeedApproveJournalLine>();
            // Only lines that name a rule but have neither a business event nor a journal line
            // need a transaction created. Other lines pass through unchanged.
            var ruleMatchedBankTxLines = bankFeedApproveJournalLines.Where(a => a.BankFeedRuleId.HasValue && !a.BusinessEventId.HasValue && !a.JournalLineId.HasValue).ToList();

            if (ruleMatchedBankTxLines.Count == 0)
            {
                return;
            }

            var bankFeedTransactions = BankFeedsRepository.GetBankFeedTransactions(context, ruleMatchedBankTxLines.Select(a => a.BankFeedTransactionId).ToArray()).ToList();

            // Loads all referenced rules in one call; lines without a rule id contribute 0 here.
            var rules = MatchTransactionRepository.GetAllMatchRules(context, ruleMatchedBankTxLines.Select(a => a.BankFeedRuleId.GetValueOrDefault()).ToArray()).ToList();

            var bankFeedAccount = BankFeedAccountService.GetBankFeedAccountsByAccountIds(new[] { accountId }).FirstOrDefault();

            // Without a bank feed account for this account id no transactions are created, and the
            // lines continue to normal approval as they are.
            if (bankFeedAccount == null)
            {
                return;
            }

            var cardList = GetCardListByIds(rules);

            foreach (var proposedJournalLine in ruleMatchedBankTxLines)
            {
                // A line whose feed transaction cannot be loaded is skipped without error.
                var bankFeedTransaction = bankFeedTransactions.FirstOrDefault(a => a.Id == proposedJournalLine.BankFeedTransactionId);
                if (bankFeedTransaction == null)
                {
                    continue;
                }

                var rule = rules.FirstOrDefault(a => a.RecordId == proposedJournalLine.BankFeedRuleId);
                if (rule == null)
                {
                    // A missing rule throws outside the try block, so ignoreErrors does not
                    // suppress it.
                    throw new HuxleyValidationException(
                    new ValidationResult(ValidationCodes.BankFeedMatchRuleNotFound, Severity.Error)
                    {
                        BusinessObject = proposedJournalLine,
                        PropertyName = "BankFeedRuleId",
                        Severity = Severity.Error
                    });
                }

                // The rule's allocations are worked out against this transaction's amount before
                // they are read.
                rule.SetAllocationAmount(bankFeedTransaction.Amount);
                var allocations = rule.BankFeedRuleAllocations;

                try
                {
                    string eventId = null;
                    // Credits create a receive-money entry, using the event id from GetEventId.
                    // Debits create a spend-money entry. Either call may set eventId through the
                    // ref argument.
                    int? businessEventId = bankFeedTransaction.IsCredit
                        ? CreateReceiveMoney(accountId, GetEventId(bankFeedAccount, bankFeedTransaction), bankFeedTransaction, rule, allocations, cardList, ref eventId)
                        : CreateSpendMoney(accountId, bankFeedTransaction, rule, allocations, cardList, ref eventId);

                    // A null result leaves the line without a business event, so it is later
                    // validated as it stands.
                    if (businessEventId != null)
                    {
                        proposedJournalLine.BusinessEventId = businessEventId;
                        proposedJournalLine.EventId = eventId;
                    }
                }
                catch (HuxleyValidationException ex)
                {
                    // With ignoreErrors false the validation error ends the whole approval.
                    if (!ignoreErrors)
                    {
                        throw;
                    }

                    // if errors are ignored the line is left out of approval.
                    _logger.InformationException("Validation error occurred while creating transaction, but has been ignored.", ex);
                    // Ignored lines are added to alreadyApprovedIds in ApproveTransaction, so they
                    // are neither validated nor approved.
                    ignoredLines.Add(proposedJournalLine);
                }
            }
        }

        private List<ICard> GetCardListByIds(List<BankFeedRuleEntity> rules)
        {
            var cardList = new List<ICard>();

            // Distinct card ids are loaded in batches of ParameterSize, with one CardService call
            // per batch. Rules without a card add nothing, and no rules give an empty list.
            rules.Where(x => x.CardId != null)
                .Select(x => x.CardId.Value)
                .Distinct()
                .Split(ParameterSize)
                .ForEach(x => cardList.AddRange(CardService.GetMultipleItemsById(x).ToList()));
            return cardList;
        }
    }
}

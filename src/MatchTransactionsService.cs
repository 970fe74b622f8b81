/*
 * Finds and proposes matches between bank feed transaction lines and ledger data for one account.
 * GetMatchTransactionsForType picks a path from the filter. For Match, it runs a two-rule
 * MatchTransactionEngine and loads perfect-match bank lines with their journal lines. It then adds
 * rule proposals, optional allocatable business events and inter-account transfer pairs, and each
 * step leaves out transactions already claimed by earlier steps. Record and Exchange only load
 * stored lines. Every public entry except GetMatchMultiBankTransactionsToCreateTransfer, which
 * uses the caller's context, opens its own adapter context from the company file connection and
 * disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.BankFeeds;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds;
using VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.Factory;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.LiveServices.Services.BankFeeds.MatchTransactionRules;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds
{
    /// <summary>
    /// Service exposed through IMatchTransactionsService. Instance state is only the repository
    /// manager and two repositories created in the constructor, so calls share no per-request data.
    /// </summary>
    [RegisterProfiledType(typeof (IMatchTransactionsService), ProductCode.Service, ComplianceRegion.Service)]
    [EndpointContract(typeof (IMatchTransactionsService))]
    public class MatchTransactionsService : Service, IMatchTransactionsService
    {
        /// <summary>
        /// Kept after construction so that each call can create a fresh adapter context from
        /// CompanyFile.Connection.
        /// </summary>
        private readonly IRepositoryFactoryManager _manager;
        private readonly IMatchTransactionRepository _matchTransactionRepository;
        private readonly IBankFeedsRepository _bankFeedsRepository;
        /// <summary>
        /// Largest number of whole days allowed between the debit side and the credit side of a
        /// paired transfer in IsWithinTransferTimeWindow.
        /// </summary>
        private static readonly int TimeWindowOfTransferRule = 7;

        /// <summary>
        /// Constructor used to instantiate the Service
        /// </summary>
        /// <param name="cf">Service uses the Company File dependency.</param>
        public MatchTransactionsService(ICompanyFile cf)
            : this(cf, RepositoryFactoryManager.Instance)
        {
        }

        /// <summary>
        /// Internal constructor allowing for injection of RepositoryFactoryManager object 
        /// to assist with unit testing
        /// </summary>
        /// <param name="cf">Dependency on specific implementation of ICompanyFile</param>
        /// <param name="manager">IRepositoryFactoryManager</param>
        internal MatchTransactionsService(ICompanyFile cf, IRepositoryFactoryManager manager)
            : base(cf)
        {
            // Both repositories are created once here and reused across calls, while adapter
            // contexts are created per call from the same manager.
            _manager = manager;
            _matchTransactionRepository = manager.CreateRepository<IMatchTransactionRepository>();
            _bankFeedsRepository = manager.CreateRepository<IBankFeedsRepository>();
        }

        /// <summary>
        /// Returns the same instance as _matchTransactionRepository, so the two names are used
        /// interchangeably throughout the class.
        /// </summary>
        private IMatchTransactionRepository MatchTransactionsRepository
        {
            get { return _matchTransactionRepository; }
        }

        /// <summary>
        /// Auto-match differs from manual match in two ways. The settlement id rule gets
        /// isAutoMatch set to true, and transfer pairing only looks at unmatched lines within the
        /// filter's start and end dates.
        /// </summary>
        public IBankFeedMatchTransactions GetAutoMatchTransactions(IBankFeedsMatchTransactionFilter filter)
        {
            return GetMatchTransactionsForType(filter, true);
        }

        public IBankFeedMatchTransactions GetMatchTransactions(IBankFeedsMatchTransactionFilter filter)
        {
            return GetMatchTransactionsForType(filter);
        }

        /// <summary>
        ///   Main driver for returning various match transaction data.
        /// </summary>
        /// <param name="filter"> </param>
        /// <returns>
        ///   <see cref="BankFeedMatchTransactions"/>.
        /// </returns>
        private IBankFeedMatchTransactions GetMatchTransactionsForType(IBankFeedsMatchTransactionFilter filter, bool isAutoMatch = false)
        {
            // The account id is needed later for transfer pairing, which keeps only pairs touching
            // this account, and for rule proposals. A missing value fails before any context is
            // opened.
            if (!filter.AccountId.HasValue)
            {
                throw new ArgumentOutOfRangeException("filter", "AccountId is required");
            }

            var transactions = new BankFeedMatchTransactions();
            
            // One context serves every repository call on this path and is disposed when the
            // switch ends, including when a branch throws.
            using (IAdapterContext context = _manager.CreateAdapterContext(CompanyFile.Connection))
            {
                switch (filter.SelectedTransactionType)
                {
                    case BankFeedMatchTransactionFilterType.Match:

                        // Rules run in the order added, settlement id first, then description;
                        // what the engine does with that order is decided inside
                        // MatchTransactionEngine.
                        var engine = new MatchTransactionEngine();

                        engine.AddRule(new MatchTransactionBySettlementIdRule(MatchTransactionsRepository, CompanyFile, isAutoMatch));
                        engine.AddRule(new MatchTransactionByDescriptionRule(MatchTransactionsRepository, CompanyFile));

                        IList<IMatchBankTransactionsWithJournalLines> matchedBankTransactionsWithJournalLines = engine.Execute(context, filter);
                        
                        // Several bank lines can map to the same journal line, so ids are
                        // de-duplicated before the journal lines are fetched.
                        int[] matchedJournalLineIds = matchedBankTransactionsWithJournalLines.Select(a => a.JournalLineId)
                            .Distinct()
                            .ToArray();

                        transactions.MatchBankTransactionsWithJournalLines = matchedBankTransactionsWithJournalLines;
                        transactions.BankTransactionLines = _matchTransactionRepository.GetBankTransactionLines(context, filter, FeedTransactionStatus.PerfectMatch);
                        transactions.JournalLines = _matchTransactionRepository.GetMatchedJournalLines(context, matchedJournalLineIds);
                        
                        // This step has to come after MatchBankTransactionsWithJournalLines and
                        // BankTransactionLines are assigned, because GetProposedTransactions reads
                        // both from the transactions object to find lines not yet matched.
                        transactions.MatchBankTransactionsProposedFromRule = GetProposedTransactions(context, filter.AccountId.Value, transactions);
                        if (filter.GetAllocatableBusinessEvents)
                        {
                            // Runs after proposals are set because it excludes proposed
                            // transaction ids. When the flag is false the property is not assigned
                            // here, and GetMatchMultiBankTransactionsToCreateTransfer then treats
                            // it as empty.
                            transactions.MatchBankTransactionsWithAllocatableBusinessEvents = GetAllocatableBusinessEvents(context, transactions);
                        }

                        // Transfer pairing runs last because it excludes every transaction claimed
                        // by journal matches, rule proposals and allocatable events. isAutoMatch
                        // is passed on as the date-range switch.
                        transactions.MatchMultiBankTransactionsToCreateTransfer = GetMatchMultiBankTransactionsToCreateTransfer(context, filter, transactions, isAutoMatch);
                        break;
                    case BankFeedMatchTransactionFilterType.Record:

                        // Materialized so that the lines can be both assigned to the result and
                        // scanned for journal line ids without enumerating the repository result
                        // twice.
                        var approvedBankFeedJournalLines = _bankFeedsRepository.GetBankFeedJournalLines(context, filter).ToList();

                        int[] approvedJournalLineIds = approvedBankFeedJournalLines.Select(a => a.JournalLineId)
                            .Distinct()
                            .ToArray();

                        transactions.ApprovedBankFeedJournalLines = approvedBankFeedJournalLines;
                        transactions.BankTransactionLines = _matchTransactionRepository.GetBankTransactionLines(context, filter, FeedTransactionStatus.Approved);
                        transactions.JournalLines = _matchTransactionRepository.GetMatchedJournalLines(context, approvedJournalLineIds);
                        break;
                    // Exchange only returns the bank lines in Exchange status. Journal lines,
                    // proposals and transfers stay unset.
                    case BankFeedMatchTransactionFilterType.Exchange:
                        transactions.BankTransactionLines = _matchTransactionRepository.GetBankTransactionLines(context, filter, FeedTransactionStatus.Exchange);
                        break;

                    default:
                        // Any filter type outside Match, Record and Exchange is rejected inside
                        // the using block, so the context is still disposed.
                        throw new ArgumentOutOfRangeException("filter", "SelectedTransactionType value is not defined.");
                }
            }
            return transactions;
        }

        /// <summary>
        /// Public rule-driven proposal path. It loads the requested rules by id and keeps only
        /// those that are active and apply to this account, either through ApplyToAllAccounts or a
        /// rule account entry. An invoice or bill rule must also carry a CardId that currently has
        /// an open invoice or bill. Transactions are not de-duplicated across rules, so one
        /// transaction id appears once for each rule that returns it.
        /// </summary>
        public IEnumerable<IBankFeedMatchProposedLine> GetProposedTransactionsBasedOnRules(int accountId, int[] ruleIds)
        {
            using (IAdapterContext context = _manager.CreateAdapterContext(CompanyFile.Connection))
            {
                var result = new List<IBankFeedMatchProposedLine>();
                var rules = CompanyFile.Application.CreateService<IBankFeedRuleService>(CompanyFile)
                    .GetRuleByIdWithAccountsAllocationsConditions(ruleIds).ToList();

                // Both card lookups return an empty array without touching the repository when no
                // rule of that type is present, so the filters below then drop every invoice or
                // bill rule.
                var cardsInOpenInvoices = GetCardsInOpenInvoices(context, accountId, rules);
                var cardsInOpenBills = GetCardsInOpenBills(context, accountId, rules);

                var applicableRules = rules.Where(rule => rule.IsActive)
                    .Where(rule => rule.ApplyToAllAccounts || rule.BankFeedRuleAccounts.Any(a => a.AccountId == accountId))
                    .Where(rule => rule.BankFeedRuleType != BankFeedRuleType.Invoice
                                   || (rule.CardId.HasValue && cardsInOpenInvoices.Contains(rule.CardId.Value)))
                    .Where(rule => rule.BankFeedRuleType != BankFeedRuleType.Bill
                                   || (rule.CardId.HasValue && cardsInOpenBills.Contains(rule.CardId.Value)));

                foreach (var rule in applicableRules)
                {
                    // The repository is asked for transaction ids per rule. Each id becomes a
                    // proposal carrying the rule's id, type, name as memo and card, but no date or
                    // amount.
                    result.AddRange(MatchTransactionsRepository.GetProposedTransactionsBasedOnRules(context, accountId, rule)
                        .Select(transactionId => new MatchBankTransactionsProposedFromRule
                        {
                            BankFeedTransactionId = transactionId,
                            BankFeedRuleId = rule.Id,
                            BankFeedRuleType = rule.BankFeedRuleType,
                            Memo = rule.Name,
                            CardId = rule.CardId
                        }));
                }

                return result;
            }
        }

        public IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> GetMatchBankFeedTransactionsWithTransferEvents(IBankFeedsMatchTransactionWithTransferEventsFilter filter)
        {
            using (IAdapterContext context = _manager.CreateAdapterContext(CompanyFile.Connection))
            {
                // Opens a context per call and passes the filter straight to the repository.
                return _matchTransactionRepository.GetMatchBankTransactionsWithTransferEvents(context, filter);
            }
        }

        /// <summary>
        /// Pairs unmatched bank lines from two different accounts into proposed transfers between
        /// them. It works in two passes: lines whose description marks them as a transfer are
        /// grouped by amount, and the remaining unmatched lines are grouped by calendar day and
        /// amount. The configuration switch turns the whole feature off. Apart from the repository
        /// read, the work is deferred LINQ over lists built here.
        /// </summary>
        public IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> GetMatchMultiBankTransactionsToCreateTransfer(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, IBankFeedMatchTransactions matchTransactions, bool shouldFilterByDateRange = false)
        {
            // When the rule is disabled, an empty list is returned and no repository call is made.
            if (!CompanyFile.Application.ConfigurationSettings.IsMatchTransactionByAvailableInformationRuleEnabled)
            {
                return new List<IMatchMultiBankTransactionsToCreateTransfer>();
            }

            // A transaction that already has a journal match, a rule proposal or an allocatable
            // event must not also be offered as a transfer.
            var matchedTransactionIds = new HashSet<int>(matchTransactions.MatchBankTransactionsWithJournalLines.Select(x => x.BankFeedTransactionId));
            matchedTransactionIds.UnionWith(matchTransactions.MatchBankTransactionsProposedFromRule.Select(x => x.BankFeedTransactionId));
            // MatchBankTransactionsWithAllocatableBusinessEvents is only set when
            // filter.GetAllocatableBusinessEvents is true, and may be null; then it adds nothing.
            matchedTransactionIds.UnionWith(matchTransactions.MatchBankTransactionsWithAllocatableBusinessEvents?.Select(x => x.BankFeedTransactionId) ?? Enumerable.Empty<int>());

            // With shouldFilterByDateRange set, only lines between filter.StartDate and
            // filter.EndDate are read. Otherwise every unmatched line is read, from all accounts,
            // so that the other side of a transfer can be found.
            var unmatchedTransactions = (shouldFilterByDateRange ?
                _matchTransactionRepository.GetAllUnmatchedBankTransactionLinesByDate(context, filter.StartDate, filter.EndDate) :
                _matchTransactionRepository.GetAllUnmatchedBankTransactionLines(context))
                .Where(x => !matchedTransactionIds.Contains(x.BankFeedTransactionId)).ToList();

            // Since both transactions only differ in sign(!) (amount, date and description is the same), the group by Amount is sufficient
            var existingTransfers = GetValidTransferEvents(filter, unmatchedTransactions.Where(x => MatchTransactionHelper.IsDescriptionContainsTransferMoney(x.Description)), x => x.Amount).ToList();

            // Rest of transaction are having combination between of Date and Amount
            var handledTransactionIds = existingTransfers.SelectMany(x => new[] { x.ToBankFeedTransactionId, x.FromBankFeedTransactionId }).ToHashSet();
            // Lines already paired in the first pass are removed, so that the same-day pass cannot
            // pair them a second time.
            var restOfTransactions = unmatchedTransactions.Where(x => !handledTransactionIds.Contains(x.BankFeedTransactionId)).ToList();
            // Grouping on x.Date.Date puts lines from the same calendar day together, whatever the
            // time of day. For example, a debit of 250.00 on account 1 and a credit of 250.00 on
            // account 2, both on the same day, form one group and become one transfer from account
            // 1 to account 2 with a zero-day gap.
            IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> viaTimeWindow =
                GetValidTransferEvents(
                    filter, 
                    restOfTransactions, 
                    x => new { x.Date.Date, x.Amount });

            // Same-day pairs come first in the returned sequence, followed by the pairs found from
            // transfer descriptions.
            return viaTimeWindow.Concat(existingTransfers);
        }

        /// <summary>
        /// Turns groups of candidate lines into transfer proposals. A group only qualifies if it
        /// has exactly two lines, at least one on the filter's account, the two on different
        /// accounts, and one credit with one debit. Three lines sharing a key, for example three
        /// 100.00 lines on the same day, yield nothing, because they cannot be paired without
        /// ambiguity.
        /// </summary>
        private static IEnumerable<IMatchMultiBankTransactionsToCreateTransfer> GetValidTransferEvents<T>(IBankFeedsMatchTransactionFilter filter,
            IEnumerable<IBankFeedTransactionLine> possibleTransferEvents, Func<IBankFeedTransactionLine, T> groupByRule)
        {
            return possibleTransferEvents
                .GroupBy(groupByRule)
                .Where(group => group.Count() == 2)
                .Where(group => group.Any(transaction => transaction.AccountId == filter.AccountId))
                .Where(group => group.ElementAt(0).AccountId != group.ElementAt(1).AccountId)
                .Where(group => group.ElementAt(0).IsCredit != group.ElementAt(1).IsCredit)
                .Select(group =>
                {
                    // The debit side is treated as the source account and the credit side as the
                    // destination. The amount is taken from the debit line, and dates are cut to
                    // the day.
                    var fromTransaction = group.First(a => !a.IsCredit);
                    var toTransaction = group.First(a => a.IsCredit);

                    return new MatchMultiBankTransactionsToCreateTransfer
                    {
                        FromBankFeedTransactionId = fromTransaction.BankFeedTransactionId,
                        ToBankFeedTransactionId = toTransaction.BankFeedTransactionId,
                        FromAccountId = fromTransaction.AccountId.Value,
                        ToAccountId = toTransaction.AccountId.Value,
                        Amount = fromTransaction.Amount,
                        FromBankFeedTransactionDate = fromTransaction.Date.Date,
                        ToBankFeedTransactionDate = toTransaction.Date.Date
                    };
                })
                .Where(a => IsWithinTransferTimeWindow(a.FromBankFeedTransactionDate, a.ToBankFeedTransactionDate));
        }

        /// <summary>
        /// Accepts a pair only when the debit date is not after the credit date and the gap is at
        /// most TimeWindowOfTransferRule whole days. For example, a debit on the 1st and a credit
        /// on the 8th give 7 days and pass, a credit on the 9th gives 8 days and fails, and a
        /// credit before the debit fails outright.
        /// </summary>
        private static bool IsWithinTransferTimeWindow(DateTime fromDate, DateTime toDate)
        {
            if (!DateUtility.IsOnOrBefore(fromDate, toDate))
            {
                return false;
            }

            // TimeSpan.Days counts whole days only. The dates passed in are already cut to
            // midnight, so this is the plain difference in calendar days.
            return (toDate - fromDate).Days <= TimeWindowOfTransferRule;
        }

        #region Private functions

        /// <summary>
        /// Get distinct Card Id in an open bill
        /// </summary>        
        private int[] GetCardsInOpenBills(IAdapterContext context, int accountId, IEnumerable<IBankFeedRule> rules)
        {
            // Only bill rules are considered, and the list is materialized so that the empty check
            // does not re-enumerate the rules.
            var ruleApplyForBill = rules.Where(a => a.BankFeedRuleType == BankFeedRuleType.Bill).ToList();

            if (ruleApplyForBill.Count == 0)
            {
                return new int[0];
            }

            // Bill rules with no CardId contribute nothing. The repository is asked which of the
            // remaining distinct cards actually have an open bill on this account.
            int[] cardIds = ruleApplyForBill.Where(a => a.CardId.HasValue).Select(a => a.CardId.Value)
                .Distinct()
                .ToArray();

            // Check bill exist for account
            return MatchTransactionsRepository.GetCardsInOpenBills(context, accountId, cardIds).ToArray();
        }

        /// <summary>
        /// Get distinct Card Id in an open invoice
        /// </summary>        
        private int[] GetCardsInOpenInvoices(IAdapterContext context, int accountId, IEnumerable<IBankFeedRule> rules)
        {
            // Works the same way as GetCardsInOpenBills, but for invoice rules and open invoices.
            // An empty array is returned without a repository call when no invoice rule is
            // present.
            var ruleApplyForInvoice = rules.Where(a => a.BankFeedRuleType == BankFeedRuleType.Invoice).ToList();

            if (ruleApplyForInvoice.Count == 0)
            {
                return new int[0];
            }
            var cardIds = ruleApplyForInvoice.Where(a => a.CardId.HasValue)
                .Select(a => a.CardId.Value)
                .Distinct()
                .ToArray();

            //Check invoice exist for account and cardId of rule
            return MatchTransactionsRepository.GetCardsInOpenInvoices(context, accountId, cardIds).ToArray();
        }

        /// <summary>
        /// Finds business events that could be allocated to bank lines not yet claimed by a journal
        /// match or a rule proposal. It returns null when no bank lines were loaded. Either the
        /// configured in-memory rules are used, or, when both invoice and bill rules are disabled,
        /// a single repository query.
        /// </summary>
        private IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> GetAllocatableBusinessEvents(IAdapterContext context, IBankFeedMatchTransactions matchTransactions)
        {
            if (matchTransactions.BankTransactionLines == null)
            {
                return null;
            }
            
            var matchedTransactionIds = new HashSet<int>(matchTransactions.MatchBankTransactionsWithJournalLines.Select(x => x.BankFeedTransactionId));
            matchedTransactionIds.UnionWith(matchTransactions.MatchBankTransactionsProposedFromRule.Select(x => x.BankFeedTransactionId));

            var businessEventResultForInvoiceOrBill = new List<IMatchBankTransactionWithAllocatableBusinessEvent>();

            // Because Description of AU not contain InvoiceNumber and CustomerLastName, we have to add a check for all region
            if (CompanyFile.Application.ConfigurationSettings.IsMatchTransactionByInvoiceNumberAndCustomerNameRuleEnabled
                || CompanyFile.Application.ConfigurationSettings.IsMatchTransactionByBillNumberAndSupplierNameRuleEnabled)
            {
                // Candidate lines, open business events and contacts are all materialized once and
                // shared by every rule built below.
                var bankFeedTransactionLines = matchTransactions.BankTransactionLines
                    .Where(x => !matchedTransactionIds.Contains(x.BankFeedTransactionId)).ToList();

                var openBusinessEvents = MatchTransactionsRepository.GetOpenBusinessEvents(context).ToList();
                var contacts = MatchTransactionsRepository.GetContacts(context).ToList();

                var matchTransactionRules = new List<MatchBankTransactionBaseRule>()
                {
                    new MatchWithBusinessEventByInvoiceNumberRule(openBusinessEvents, bankFeedTransactionLines, CompanyFile.Application.ConfigurationSettings),
                    new MatchWithMultiBusinessEventsByInvoiceNumberRule(openBusinessEvents, bankFeedTransactionLines, CompanyFile.Application.ConfigurationSettings),
                    new MatchWithBusinessEventByContactNameRule(openBusinessEvents, bankFeedTransactionLines, CompanyFile.Application.ConfigurationSettings, contacts)
                };

                if (CompanyFile.Application.ConfigurationSettings.IsMatchTransactionForInvoiceOrBillBySameAmountRuleEnabled)
                {
                    // The same-amount rule receives the very list that collects results. Because
                    // it is added last, that list already holds the output of the three earlier
                    // rules when it executes.
                    matchTransactionRules.Add(new MatchWithBusinessEventBySameAmountRule(openBusinessEvents, bankFeedTransactionLines, businessEventResultForInvoiceOrBill));
                }

                // Rules run in list order, and each rule's output is appended to the shared
                // result.
                foreach (var rule in matchTransactionRules)
                {
                    businessEventResultForInvoiceOrBill.AddRange(rule.Execute());
                }
            }
            else
            {                
                // Only the ids of lines not yet claimed are sent to the repository.
                int[] transactionIds = matchTransactions.BankTransactionLines.Select(x => x.BankFeedTransactionId)
                    .Where(x => !matchedTransactionIds.Contains(x))
                    .ToArray();

                var businessEvents = MatchTransactionsRepository.GetAllocatableBusinessEvents(context, transactionIds);

                // A null result from the repository stays null rather than becoming an empty list.
                businessEventResultForInvoiceOrBill = businessEvents?.ToList();
            }

            return businessEventResultForInvoiceOrBill;
        }

        /// <summary>
        ///   Match Transaction against Rules
        /// </summary>
        /// <param name="context">
        ///   <see cref="IAdapterContext"/>
        /// </param>
        /// <param name="accountId"> </param>
        /// <param name="matchTransactions">
        ///   <see cref="IBankFeedMatchTransactions"/>.
        /// </param>
        /// <returns>
        ///   <see cref="IBankFeedMatchProposedLine"/>.
        /// </returns>
        private IEnumerable<IBankFeedMatchProposedLine> GetProposedTransactions(IAdapterContext context, int accountId, IBankFeedMatchTransactions matchTransactions)
        {
            if (matchTransactions.BankTransactionLines == null)
            {
                return null;
            }

            var matchedTransactionIds = matchTransactions.MatchBankTransactionsWithJournalLines
                .Select(m => m.BankFeedTransactionId)
                .ToList();

            // Except also removes duplicate ids, so each unmatched transaction id is listed once.
            var unmatchedTransactionIds = matchTransactions.BankTransactionLines
                .Select(t => t.BankFeedTransactionId)
                .Except(matchedTransactionIds)
                .ToList();

            var proposedTransactions = matchTransactions.BankTransactionLines
                .Where(a => unmatchedTransactionIds.Contains(a.BankFeedTransactionId));

            return GetProposedTransactionsBasedOnRules(context, accountId, proposedTransactions);
        }

        /// <summary>
        /// Runs invoice rules, then bill rules, then all other rules against one shared proposal
        /// list. Because each rule only sees lines not yet proposed, a line claimed by an invoice
        /// rule is never offered to a bill, spending or receipt rule.
        /// </summary>
        private IEnumerable<IBankFeedMatchProposedLine> GetProposedTransactionsBasedOnRules(
            IAdapterContext context,
            int accountId,
            IEnumerable<IBankFeedTransactionLine> unmatchedTransactions)
        {
            var retVal = new List<IBankFeedMatchProposedLine>();

            // A positive account id loads the matching rules for that account. Zero or a negative
            // id loads rules through the all-transactions query, which still receives the id.
            var allRules = accountId > 0
                ? MatchTransactionsRepository.GetMatchingRules(context, accountId).ToList()
                : MatchTransactionsRepository.GetMatchingRulesForAllTransactions(context, accountId).ToList();

            // Materialized so that each rule pass enumerates the same fixed list instead of
            // re-running the caller's query.
            var transactions = unmatchedTransactions.ToList();

            MatchAgainstInvoiceRule(context, accountId, allRules, transactions, retVal);
            MatchAgainstBillRule(context, accountId, allRules, transactions, retVal);

            MatchAgainstTransactionRule(allRules, transactions, retVal);

            return retVal;
        }

        private void MatchAgainstInvoiceRule(IAdapterContext context, int accountId, IEnumerable<BankFeedRuleEntity> allRules,
            List<IBankFeedTransactionLine> bankFeedTransactionLines, List<IBankFeedMatchProposedLine> proposals)
        {
            // RuleType is compared as an int against the enum value, because the entity stores the
            // raw number.
            var invoiceRules = allRules.Where(a => a.RuleType == (int)BankFeedRuleType.Invoice).ToList();

            if (invoiceRules.Count == 0)
            {
                return;
            }

            int[] cardIdsFromRule = invoiceRules.Where(a => a.CardId.HasValue).Select(a => a.CardId.Value).Distinct().ToArray();

            // Select those are existing
            var cardIdsInInvoice = MatchTransactionsRepository.GetCardsInOpenInvoices(context, accountId, cardIdsFromRule).ToList();
            // Stops early when none of the rule cards has an open invoice, so that no invoice rule
            // can propose anything.
            if (!cardIdsInInvoice.Any())
            {
                return;
            }

            // Only invoice rules whose card has an open invoice on this account are passed to the
            // shared matcher.
            var validInvoiceRules = invoiceRules.Where(a => a.CardId.HasValue && cardIdsInInvoice.Contains(a.CardId.Value));

            MatchRules(bankFeedTransactionLines, proposals, validInvoiceRules);
        }

        private void MatchAgainstBillRule(IAdapterContext context, int accountId, IEnumerable<BankFeedRuleEntity> allRules,
            List<IBankFeedTransactionLine> bankFeedTransactionLines, List<IBankFeedMatchProposedLine> proposals)
        {
            var billRules = allRules.Where(a => a.RuleType == (int)BankFeedRuleType.Bill).ToList();

            if (billRules.Count == 0)
            {
                return;
            }

            int[] cardIdsFromRule = billRules.Where(a => a.CardId.HasValue)
                                             .Select(a => a.CardId.Value)
                                             .Distinct()
                                             .ToArray();

            // Select those are existing
            var cardIdsInBill = MatchTransactionsRepository.GetCardsInOpenBills(context, accountId, cardIdsFromRule).ToList();
            // Without any card that has an open bill, no bill rule runs.
            if (!cardIdsInBill.Any())
            {
                return;
            }

            var validBillRules = billRules.Where(a => a.CardId.HasValue && cardIdsInBill.Contains(a.CardId.Value));

            MatchRules(bankFeedTransactionLines, proposals, validBillRules);
        }

        /// <summary>
        /// Everything that is neither an invoice rule nor a bill rule falls here.
        /// MeetsRuleConstraints later accepts only spending rules for debits and receipt rules for
        /// credits.
        /// </summary>
        private void MatchAgainstTransactionRule(IEnumerable<IBankFeedRule> allRules,
            IList<IBankFeedTransactionLine> bankFeedTransactionLines, List<IBankFeedMatchProposedLine> proposals)
        {
            var transactionRules = allRules.Where(a => a.BankFeedRuleType != BankFeedRuleType.Invoice
                                                       && a.BankFeedRuleType != BankFeedRuleType.Bill);

            MatchRules(bankFeedTransactionLines, proposals, transactionRules);
        }

        /// <summary>
        /// Applies rules one at a time, appending proposals to the shared list. The conditions
        /// within one rule combine as AND, since each filter narrows the previous candidates. For
        /// example, Contains "rent" followed by an Amount ContainsOneOf of "1200,1250" keeps only
        /// lines containing "rent" with an amount of 1200 or 1250.
        /// </summary>
        private void MatchRules(IList<IBankFeedTransactionLine> bankFeedTransactionLines,
            List<IBankFeedMatchProposedLine> proposals,
            IEnumerable<IBankFeedRule> rules)
        {
            foreach (var rule in rules)
            {
                // Candidates are recomputed for each rule from the proposals gathered so far, so a
                // line proposed by an earlier rule is skipped by later ones, and each line gets at
                // most one proposal on this path.
                var matchCandidates = GetInitialMatchCandidates(bankFeedTransactionLines, proposals);

                foreach (var ruleCondition in rule.BankFeedRuleConditions)
                {
                    // Null, empty and whitespace-only criteria are ignored, so such a condition
                    // does not narrow the candidates at all.
                    if (ruleCondition.CriteriaValue != null)
                    {
                        var criteria = ruleCondition.CriteriaValue.Trim();

                        if (criteria.Length != 0)
                        {
                            // Contains, StartsWithOneOf and EndssWithOneOf are checked before the
                            // field, so they always test the description text whatever the
                            // condition's field is. Any other pairing of field and match type
                            // falls through and leaves the candidates unchanged.
                            if (ruleCondition.CriteriaMatch == (int)BankFeedRuleMatchCriteria.Contains)
                            {
                                matchCandidates = MatchContains(matchCandidates, rule, criteria);
                            }                       
                            else if (ruleCondition.CriteriaMatch == (int)BankFeedRuleMatchCriteria.StartsWithOneOf)
                            {
                                matchCandidates = MatchStartsOneOfManyDescriptions(matchCandidates, rule, criteria);
                            }
                            else if (ruleCondition.CriteriaMatch == (int)BankFeedRuleMatchCriteria.EndssWithOneOf)
                            {
                                matchCandidates = MatchEndsOneOfManyDescriptions(matchCandidates, rule, criteria);
                            }
                            else if (ruleCondition.CriteriaField == (int)BankFeedRuleCriteriaField.Description
                                     && ruleCondition.CriteriaMatch == (int)BankFeedRuleMatchCriteria.ContainsOneOf)
                            {
                                matchCandidates = MatchContainsOneOfManyDescriptions(matchCandidates, rule, criteria);
                            }
                            else if (ruleCondition.CriteriaField == (int)BankFeedRuleCriteriaField.Amount
                                     && ruleCondition.CriteriaMatch == (int)BankFeedRuleMatchCriteria.ContainsOneOf)
                            {
                                matchCandidates = MatchContainsOneOfManyAmounts(matchCandidates, rule, criteria);
                            }
                        }
                    }
                }

                // A rule whose conditions were all skipped proposes every remaining candidate that
                // passes MeetsRuleConstraints.
                proposals.AddRange(CreateProposalsFromCandidates(rule, matchCandidates.Where(line => MeetsRuleConstraints(rule, line))));
            }
        }

        private static IEnumerable<IBankFeedTransactionLine> GetInitialMatchCandidates(IEnumerable<IBankFeedTransactionLine> bankFeedTransactionLines,
            IEnumerable<IBankFeedMatchProposedLine> proposals)
        {
            var alreadyMatchedProposals = proposals.Select(a => a.BankFeedTransactionId).ToList();

            return bankFeedTransactionLines.Where(a => !alreadyMatchedProposals.Contains(a.BankFeedTransactionId));
        }

        private static IEnumerable<IBankFeedMatchProposedLine> CreateProposalsFromCandidates(IBankFeedRule rule,
            IEnumerable<IBankFeedTransactionLine> matchCandidates)
        {
            foreach (var line in matchCandidates)
            {
                yield return new MatchBankTransactionsProposedFromRule
                {
                    BankFeedTransactionId = line.BankFeedTransactionId,
                    BankFeedRuleId = rule.Id,
                    BankFeedRuleType = rule.BankFeedRuleType,
                    Date = line.Date,
                    Memo = rule.Name,
                    Amount = line.Amount,
                    CardId = rule.CardId
                };
            }
        }

        /// <summary>
        /// Case-insensitive substring test on DescriptionDisplay. Lines with no DescriptionDisplay
        /// never match.
        /// </summary>
        private static IEnumerable<IBankFeedTransactionLine> MatchContains(IEnumerable<IBankFeedTransactionLine> matchCandidates, IBankFeedRule rule, string criteria)
        {
            var result = new List<IBankFeedTransactionLine>();

            foreach (var row in matchCandidates)
            {
                // The description filters below return only lines whose direction passes
                // MeetsRuleConstraints, so a rule type with no direction here matches nothing.
                if (MeetsRuleConstraints(rule, row)
                    && row.DescriptionDisplay != null
                    && row.DescriptionDisplay.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the criteria on commas and keeps a line whose DescriptionDisplay matches any of
        /// the resulting words, ignoring case.
        /// </summary>
        private IEnumerable<IBankFeedTransactionLine> MatchContainsOneOfManyDescriptions(IEnumerable<IBankFeedTransactionLine> matchCandidates, IBankFeedRule rule, string criteria)
        {
            var result = new List<IBankFeedTransactionLine>();

            var splitCriteria = StringUtility.GetWordsFromCommaDelimited(criteria).ToList();

            foreach (var row in matchCandidates)
            {
                if (MeetsRuleConstraints(rule, row)
                    && row.DescriptionDisplay != null
                    && row.DescriptionDisplay.MatchAny(splitCriteria, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the Contains filters, this one and the ends-with filter test Description rather
        /// than DescriptionDisplay.
        /// </summary>
        private IEnumerable<IBankFeedTransactionLine> MatchStartsOneOfManyDescriptions(IEnumerable<IBankFeedTransactionLine> matchCandidates, IBankFeedRule rule, string criteria)
        {
            var result = new List<IBankFeedTransactionLine>();

            var splitCriteria = StringUtility.GetWordsFromCommaDelimited(criteria).ToList();

            foreach (var row in matchCandidates)
            {
                if (MeetsRuleConstraints(rule, row)
                    && row.Description != null
                    && row.Description.StartsWithAny(splitCriteria, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(row);
                }
            }

            return result;
        }

        private IEnumerable<IBankFeedTransactionLine> MatchEndsOneOfManyDescriptions(IEnumerable<IBankFeedTransactionLine> matchCandidates, IBankFeedRule rule, string criteria)
        {
            var result = new List<IBankFeedTransactionLine>();

            var splitCriteria = StringUtility.GetWordsFromCommaDelimited(criteria).ToList();

            foreach (var row in matchCandidates)
            {
                if (MeetsRuleConstraints(rule, row)
                    && row.Description != null
                    && row.Description.EndsWithAny(splitCriteria, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// Comma-separated amounts are parsed with decimal.TryParse, which follows the current
        /// culture. Entries that fail to parse are dropped, so a criterion with no parseable amount
        /// matches no line.
        /// </summary>
        private IEnumerable<IBankFeedTransactionLine> MatchContainsOneOfManyAmounts(IEnumerable<IBankFeedTransactionLine> matchCandidates, IBankFeedRule rule, string criteria)
        {
            var result = new List<IBankFeedTransactionLine>();

            var splitCriteria = StringUtility.GetWordsFromCommaDelimited(criteria).ToArray();

            var validAmounts = new List<decimal>();

            foreach (var candidate in splitCriteria)
            {
                decimal numericValue;
                if (decimal.TryParse(candidate, out numericValue))
                {
                    validAmounts.Add(numericValue);
                }
            }

            foreach (var row in matchCandidates)
            {
                if (MeetsRuleConstraints(rule, row)
                    && validAmounts.Contains(row.Amount))
                {
                    result.Add(row);
                }
            }

            return result;
        }

        /// <summary>
        /// Check data of Rule having the same transaction
        /// E.g: Credit transaction and transaction of create from a Invoice
        /// </summary>
        /// <param name="rule">Transaction rule</param>
        /// <param name="bankTransactionLine">Transaction data</param>
        /// <returns></returns>
        private static bool MeetsRuleConstraints(IBankFeedRule rule, IBankFeedTransactionLine bankTransactionLine)
        {
            // Invoice rules only apply to credits and bill rules only to debits.
            if (rule.BankFeedRuleType == BankFeedRuleType.Invoice)
            {
                return bankTransactionLine.IsCredit;
            }
            if (rule.BankFeedRuleType == BankFeedRuleType.Bill)
            {
                return !bankTransactionLine.IsCredit;
            }

            // Spending rules apply to debits and receipt rules to credits. Any other rule type
            // returns false.
            return (rule.BankFeedRuleType == BankFeedRuleType.Spending && !bankTransactionLine.IsCredit) ||
                   (rule.BankFeedRuleType == BankFeedRuleType.Receipt && bankTransactionLine.IsCredit);
        }

        /// <summary>
        /// Get transaction which is match the pre-defined rule.
        /// This call will not hit the the database and will use the data supplied with the method
        /// </summary>
        /// <param name="accountId">Account id of the transaction</param>
        /// <param name="unmatchedTransactions">List of transaction lines</param>
        /// <returns></returns>
        public IEnumerable<IBankFeedMatchProposedLine> GetProposedMatchingTransactions(int accountId, IEnumerable<IBankFeedTransactionLine> unmatchedTransactions)
        {
            // The context is opened before the null check because the private overload needs it
            // for the rule and open-card lookups made through MatchTransactionsRepository.
            using (IAdapterContext context = _manager.CreateAdapterContext(CompanyFile.Connection))
            {
                if (unmatchedTransactions == null)
                {
                    // A null input returns null rather than an empty sequence, and the context is
                    // still disposed.
                    return null;
                }

                return GetProposedTransactionsBasedOnRules(context, accountId, unmatchedTransactions);
            }
        }

        #endregion
    }
}

/*
 * Matches bank feed transactions against the ledger by reading whole tables through the adapter
 * context and joining them in memory. BankTransactionLines ties each feed transaction to the
 * account of its feed account through its event, and UnmatchedJournalLines builds the account's
 * journal lines not yet linked or cleared. PairUnmatched joins the two under a rule-specific test
 * and uses each journal line once. Rule conditions are checked per transaction by MeetsCondition,
 * open invoices and bills come from OpenEvents, and rule entities get their parts from
 * BankFeedRuleRepository.WithParts. Every public method returns a materialized list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using VALNEVIK.Huxley.Domain.LLBLGen.EntityClasses;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.DataAccessLayer.LLBLGen.Repositories.BankFeeds
{
    public class MatchTransactionRepository : IMatchTransactionRepository
    {
        /// <summary>
        /// The filter account's bank transactions in the status, within the filter's dates where it has them.
        /// </summary>
        public IEnumerable<IBankFeedTransactionLine> GetBankTransactionLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, FeedTransactionStatus status = FeedTransactionStatus.PerfectMatch)
        {
            // Dates are compared by calendar day with both ends inclusive; a null start or end
            // leaves that side open.
            return BankTransactionLines(context, status, filter.StartDate, filter.EndDate)
                .Where(line => line.AccountId == filter.AccountId)
                .ToList<IBankFeedTransactionLine>();
        }

        public IEnumerable<IBankFeedMatchJournalLine> GetUnmatchedJournalLines(IAdapterContext context, IBankFeedsMatchTransactionFilter filter)
        {
            return UnmatchedJournalLines(context, filter.AccountId).ToList<IBankFeedMatchJournalLine>();
        }

        public IEnumerable<CardEntity> GetContacts(IAdapterContext context)
        {
            // CardType is stored as an int, so the enum values are cast for the comparison; cards
            // of any other type are left out.
            return context.Fetch<CardEntity>().Where(card => card.CardType == (int)CardType.Customer || card.CardType == (int)CardType.Supplier).ToList();
        }

        public IEnumerable<IInvoiceNumbersFromPayment> GetInvoiceNumbersFromPayment(IAdapterContext context, int[] businessEventIds)
        {
            // All business events are loaded once, so both the payment ids and the event ids they
            // settle resolve without further queries.
            var businessEvents = context.Fetch<BusinessEventEntity>().ToDictionary(businessEvent => businessEvent.Id);
            // Distinct keeps a repeated payment id from giving two entries, and ids with no event
            // are dropped. Settled events with no number drop out of the list, and a payment left
            // with no numbers is dropped: payment 5 settling events 8 and 9 numbered INV-1 and
            // null gives InvoiceNumbers [INV-1].
            return businessEventIds.Distinct()
                .Select(id => Find(businessEvents, id))
                .Where(payment => payment != null)
                .Select(payment => new InvoiceNumbersFromPayment
                {
                    PaymentEventId = payment.Id,
                    InvoiceNumbers = payment.SettledEventIds.Select(id => Find(businessEvents, id)?.EventId).Where(number => number != null).ToList()
                })
                .Where(payment => payment.InvoiceNumbers.Any())
                .ToList<IInvoiceNumbersFromPayment>();
        }

        /// <summary>
        /// Pairs the account's bank lines with its journal lines of the same amount whose business event's number
        /// (the settlement id) is in the bank line's description.
        /// </summary>
        public IEnumerable<IMatchBankTransactionsWithJournalLines> GetMatchTransactionBySettlementIdRule(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, IList<IMatchBankTransactionsWithJournalLines> matchedResult, bool shouldFilterByDateRange)
        {
            // Events with a null or empty number are left out, because IndexOf finds an empty
            // string in any text and would match every description.
            var eventNumbers = context.Fetch<BusinessEventEntity>().Where(businessEvent => !string.IsNullOrEmpty(businessEvent.EventId)).ToDictionary(businessEvent => businessEvent.Id, businessEvent => businessEvent.EventId);
            // PairUnmatched already demands equal amount and opposite side; this test adds that
            // the event number appears in the description, ignoring case, so INV-42 matches
            // "Payment inv-42 ref". A null description counts as empty and matches nothing.
            return PairUnmatched(context, filter, matchedResult, shouldFilterByDateRange, (bankLine, journalLine) =>
                journalLine.BusinessEventId.HasValue
                && eventNumbers.TryGetValue(journalLine.BusinessEventId.Value, out var settlementId)
                && (bankLine.Description ?? string.Empty).IndexOf(settlementId, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public IEnumerable<IMatchBankTransactionsWithJournalLines> GetMatchTransactionByDateAndAmountRule(IAdapterContext context, IBankFeedsMatchTransactionFilter filter, IList<IMatchBankTransactionsWithJournalLines> matchedResult)
        {
            // Compares calendar days only; a journal line with no transaction date never matches,
            // because a null date is not equal to any DateTime.
            return PairUnmatched(context, filter, matchedResult, false, (bankLine, journalLine) => bankLine.Date.Date == journalLine.Date?.Date);
        }

        public IEnumerable<IJournalLine> GetMatchedJournalLines(IAdapterContext context, int[] journalLineIds)
        {
            // Goes through JournalLineLoader so each line carries its transaction and business
            // event; the ids are not limited to one account.
            return JournalLineLoader.Load(context, journalLine => journalLineIds.Contains(journalLine.Id)).ToList<IJournalLine>();
        }

        /// <summary>
        /// The account's bank transactions still to be matched whose direction suits the rule's type and that meet
        /// every condition of the rule that has a value.
        /// </summary>
        public IEnumerable<int> GetProposedTransactionsBasedOnRules(IAdapterContext context, int accountId, IBankFeedRule rule)
        {
            // Invoice and Receipt rules target credit bank lines; every other rule type targets
            // debits.
            var isCredit = rule.BankFeedRuleType == BankFeedRuleType.Invoice || rule.BankFeedRuleType == BankFeedRuleType.Receipt;
            // Only New transactions of the account, over all dates, are considered. Conditions
            // with a blank value are ignored, so a rule with none left proposes every line on its
            // side, since All is true for an empty set.
            return BankTransactionLines(context, FeedTransactionStatus.New, null, null)
                .Where(line => line.AccountId == accountId && line.IsCredit == isCredit)
                .Where(line => rule.BankFeedRuleConditions.Where(condition => !string.IsNullOrWhiteSpace(condition.CriteriaValue)).All(condition => MeetsCondition(line, condition)))
                .Select(line => line.BankFeedTransactionId)
                .ToList();
        }

        /// <summary>
        /// Pairs the account's bank transactions in the filter's dates with the transfer events of its journal lines
        /// still to be matched: same amount, opposite side, the transfer dated on or before the bank transaction.
        /// </summary>
        public IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> GetMatchBankTransactionsWithTransferEvents(IAdapterContext context, IBankFeedsMatchTransactionWithTransferEventsFilter filter)
        {
            // Only journal lines whose business event is a money transfer are candidates.
            var transferLines = UnmatchedJournalLines(context, filter.AccountId).Where(journalLine => journalLine.BusinessEventType == BusinessEventOfType.TransferMoney);
            // The bank side is flipped and both keys are made nullable to fit the journal line's
            // nullable amount and side; journal lines with a null amount, side or date never pair.
            // One bank transaction can join several transfers and then gives one result for each.
            // BusinessEventId.Value cannot fail, because the TransferMoney type is set only when
            // the business event was found, which also sets its id.
            return BankTransactionLines(context, FeedTransactionStatus.New, filter.StartDate, filter.EndDate)
                .Where(line => line.AccountId == filter.AccountId)
                .Join(transferLines,
                    line => new { Amount = (decimal?)line.Amount, IsCredit = (bool?)!line.IsCredit },
                    journalLine => new { journalLine.Amount, journalLine.IsCredit },
                    (line, journalLine) => new { line, journalLine })
                .Where(pair => pair.journalLine.Date <= pair.line.Date)
                .Select(pair => new MatchBankFeedTransactionsWithTransferEvents
                {
                    BankFeedTransactionId = pair.line.BankFeedTransactionId,
                    BusinessEventId = pair.journalLine.BusinessEventId.Value
                })
                .ToList<IMatchBankFeedTransactionsWithTransferEvents>();
        }

        public IEnumerable<IBankFeedTransactionLine> GetAllUnmatchedBankTransactionLinesByDate(IAdapterContext context, DateTime? startDate, DateTime? endDate)
        {
            // Covers transactions of every linked account, not one, narrowed by calendar day where
            // a date is given.
            return BankTransactionLines(context, FeedTransactionStatus.New, startDate, endDate).ToList<IBankFeedTransactionLine>();
        }

        public IEnumerable<IBankFeedTransactionLine> GetAllUnmatchedBankTransactionLines(IAdapterContext context)
        {
            return BankTransactionLines(context, FeedTransactionStatus.New, null, null).ToList<IBankFeedTransactionLine>();
        }

        public IEnumerable<int> GetCardsInOpenInvoices(IAdapterContext context, int accountId, int[] cardIds)
        {
            // Returns each card once, among those with an open invoice of the given type that has
            // a balance due.
            return CardsInOpenEvents(context, BusinessEventOfType.CustomerInvoice, cardIds);
        }

        public IEnumerable<int> GetCardsInOpenBills(IAdapterContext context, int accountId, int[] cardIds)
        {
            return CardsInOpenEvents(context, BusinessEventOfType.SupplierBill, cardIds);
        }

        /// <summary>
        /// The open customer invoices and supplier bills, as new objects on every call.
        /// </summary>
        public IEnumerable<IOpenBusinessEvent> GetOpenBusinessEvents(IAdapterContext context)
        {
            // CardId.Value cannot fail because OpenEvents keeps only events that have a card.
            return OpenEvents(context)
                .Where(businessEvent => businessEvent.EventOfType == BusinessEventOfType.CustomerInvoice || businessEvent.EventOfType == BusinessEventOfType.SupplierBill)
                .Select(businessEvent => new OpenBusinessEvent
                {
                    BusinessEventId = businessEvent.Id,
                    CardId = businessEvent.CardId.Value,
                    EventType = businessEvent.EventOfType,
                    BusinessEventDescription = businessEvent.EventId,
                    BalanceDue = businessEvent.BalanceDue,
                    DateOccurred = businessEvent.DateOccurred
                })
                .ToList<IOpenBusinessEvent>();
        }

        /// <summary>
        /// Each of the bank transactions with the open invoices (for a credit) or bills (for a debit) whose balance
        /// due is its amount, dated on or before it; the whole amount is allocated.
        /// </summary>
        public IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> GetAllocatableBusinessEvents(IAdapterContext context, int[] transactionIds)
        {
            // The open events are listed once and scanned for every transaction. Balance due must
            // equal the amount exactly, the event must be dated on or before it, and a credit
            // takes invoices while a debit takes bills: a 150.00 credit pairs with an open 150.00
            // invoice from that day or earlier, but not with a bill or a 149.99 invoice. A
            // transaction that fits several events gives one row each, and a null description
            // leaves TextField as just "Payment; ".
            var openEvents = GetOpenBusinessEvents(context).ToList();
            return BankTransactionLines(context, FeedTransactionStatus.New, null, null)
                .Where(line => transactionIds.Contains(line.BankFeedTransactionId))
                .SelectMany(line => openEvents.Where(businessEvent => businessEvent.BalanceDue == line.Amount
                        && businessEvent.DateOccurred <= line.Date
                        && businessEvent.EventType == (line.IsCredit ? BusinessEventOfType.CustomerInvoice : BusinessEventOfType.SupplierBill)),
                    (line, businessEvent) => new MatchBankTransactionWithAllocatableBusinessEvent
                    {
                        BankFeedTransactionId = line.BankFeedTransactionId,
                        BankFeedTransactionAmount = line.Amount,
                        BankFeedTransactionDescription = line.Description,
                        BankFeedTransactionDate = line.Date,
                        BusinessEventId = businessEvent.BusinessEventId,
                        BusinessEventDescription = businessEvent.BusinessEventDescription,
                        EventType = businessEvent.EventType,
                        BalanceDue = businessEvent.BalanceDue,
                        AmountToAllocate = line.Amount,
                        IsCredit = line.IsCredit,
                        CardId = businessEvent.CardId,
                        TextField = "Payment; " + line.Description
                    })
                .ToList<IMatchBankTransactionWithAllocatableBusinessEvent>();
        }

        /// <summary>
        /// The active rules for all accounts or for this one, with their parts.
        /// </summary>
        public IEnumerable<BankFeedRuleEntity> GetMatchingRules(IAdapterContext context, int accountId)
        {
            // The account test reads BankFeedRuleAccounts on the rules WithParts returns, after
            // inactive rules are filtered out.
            return BankFeedRuleRepository.WithParts(context, context.Fetch<BankFeedRuleEntity>().Where(rule => rule.IsActive))
                .Where(rule => rule.ApplyToAllAccounts || rule.BankFeedRuleAccounts.Any(account => account.AccountId == accountId))
                .ToList();
        }

        /// <summary>
        /// The active rules for all accounts, with their parts.
        /// </summary>
        public IEnumerable<BankFeedRuleEntity> GetMatchingRulesForAllTransactions(IAdapterContext context, int accountId)
        {
            return BankFeedRuleRepository.WithParts(context, context.Fetch<BankFeedRuleEntity>().Where(rule => rule.IsActive && rule.ApplyToAllAccounts)).ToList();
        }

        public IEnumerable<BankFeedRuleEntity> GetAllMatchRules(IAdapterContext context, int[] ruleIds)
        {
            // Rules are returned by id whether active or not; ids with no rule are skipped.
            return BankFeedRuleRepository.WithParts(context, context.Fetch<BankFeedRuleEntity>().Where(rule => ruleIds.Contains(rule.Id))).ToList();
        }

        /// <summary>
        /// The bank transactions in the status, within the dates given, of the feed accounts linked to an account.
        /// </summary>
        private static IEnumerable<BankFeedTransactionLine> BankTransactionLines(IAdapterContext context, FeedTransactionStatus status, DateTime? startDate, DateTime? endDate)
        {
            // Feed accounts not linked to an account are left out, so their events and
            // transactions never appear.
            var accountIds = context.Fetch<BankFeedAccountEntity>().Where(account => account.AccountId.HasValue).ToDictionary(account => account.Id, account => account.AccountId);
            // Maps each event to the account of its feed account; events of unlinked or unknown
            // feed accounts are dropped.
            var eventAccountIds = context.Fetch<BankFeedEventEntity>()
                .Where(bankFeedEvent => accountIds.ContainsKey(bankFeedEvent.BankFeedAccountId))
                .ToDictionary(bankFeedEvent => bankFeedEvent.Id, bankFeedEvent => accountIds[bankFeedEvent.BankFeedAccountId]);
            // Times are dropped on both sides, so an end date includes transactions made late on
            // that day. The indexer in the Select cannot miss, because the earlier filter kept
            // only events in eventAccountIds.
            return context.Fetch<BankFeedTransactionEntity>()
                .Where(transaction => transaction.FeedTransactionStatus == status && eventAccountIds.ContainsKey(transaction.BankFeedEventId))
                .Where(transaction => (startDate == null || transaction.Date.Date >= startDate.Value.Date) && (endDate == null || transaction.Date.Date <= endDate.Value.Date))
                .Select(transaction => ToBankTransactionLine(transaction, eventAccountIds[transaction.BankFeedEventId]));
        }

        /// <summary>
        /// Builds a line from the entity's fields with the account id given by the caller, since
        /// the entity itself does not carry it.
        /// </summary>
        internal static BankFeedTransactionLine ToBankTransactionLine(BankFeedTransactionEntity transaction, int? accountId)
        {
            return new BankFeedTransactionLine
            {
                BankFeedTransactionId = transaction.Id,
                AccountId = accountId,
                Date = transaction.Date,
                Amount = transaction.Amount,
                IsCredit = transaction.IsCredit,
                Description = transaction.Description,
                DescriptionDisplay = transaction.DescriptionDisplay
            };
        }

        /// <summary>
        /// The account's journal lines that are neither linked to a bank transaction nor cleared, with their
        /// transaction's date and their business event's type and contact.
        /// </summary>
        private static List<BankFeedMatchJournalLine> UnmatchedJournalLines(IAdapterContext context, int? accountId)
        {
            // A link to any bank feed transaction, of any account or status, marks a journal line
            // as matched.
            var linkedJournalLineIds = context.Fetch<BankFeedJournalLineEntity>().Select(link => link.JournalLineId).ToHashSet();
            var journalTransactions = context.Fetch<JournalTransactionEntity>().ToDictionary(journalTransaction => journalTransaction.Id);
            var businessEvents = context.Fetch<BusinessEventEntity>().ToDictionary(businessEvent => businessEvent.Id);
            // Cards are keyed by RecordId, which is the key business events refer to through
            // CardId.
            var cards = context.Fetch<CardEntity>().ToDictionary(card => card.RecordId);
            // Cleared lines are excluded as well as linked ones.
            return context.Fetch<JournalLineEntity>()
                .Where(journalLine => journalLine.AccountId == accountId && !journalLine.Cleared && !linkedJournalLineIds.Contains(journalLine.Id))
                .Select(journalLine =>
                {
                    // Each lookup copes with a missing row: a line with no transaction gets a null
                    // date, the Unknown event type, no event id and no contact.
                    var journalTransaction = Find(journalTransactions, journalLine.JournalTransactionId);
                    var businessEvent = Find(businessEvents, journalTransaction?.BusinessEventId);
                    var card = Find(cards, businessEvent?.CardId);
                    // For the contact, Name2 is mapped to FirstName and Name to Surname.
                    return new BankFeedMatchJournalLine
                    {
                        JournalLineId = journalLine.Id,
                        Amount = journalLine.Amount,
                        IsCredit = journalLine.IsCredit,
                        Date = journalTransaction?.DateOccurred,
                        BusinessEventType = businessEvent?.EventOfType ?? BusinessEventOfType.Unknown,
                        BusinessEventId = businessEvent?.Id,
                        IsIndividual = card?.IsIndividual ?? false,
                        FirstName = card?.Name2,
                        Surname = card?.Name,
                        CompanyName = card?.CompanyName
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Pairs each of the filter account's bank lines still to be matched with the first journal line still to be
        /// matched of the same amount and opposite side that the test accepts, each line once.
        /// </summary>
        private static List<IMatchBankTransactionsWithJournalLines> PairUnmatched(IAdapterContext context, IBankFeedsMatchTransactionFilter filter,
            IList<IMatchBankTransactionsWithJournalLines> matchedResult, bool shouldFilterByDateRange, Func<BankFeedTransactionLine, BankFeedMatchJournalLine, bool> isMatch)
        {
            // Bank transactions and journal lines already in matchedResult are excluded, so
            // chaining the rules never reuses either side of a pair.
            var matchedTransactionIds = matchedResult.Select(match => match.BankFeedTransactionId).ToHashSet();
            var matchedJournalLineIds = matchedResult.Select(match => match.JournalLineId).ToHashSet();
            var journalLines = UnmatchedJournalLines(context, filter.AccountId).Where(journalLine => !matchedJournalLineIds.Contains(journalLine.JournalLineId)).ToList();
            // Without the date flag, New transactions over all dates are searched.
            var bankLines = BankTransactionLines(context, FeedTransactionStatus.New, shouldFilterByDateRange ? filter.StartDate : null, shouldFilterByDateRange ? filter.EndDate : null)
                .Where(line => line.AccountId == filter.AccountId && !matchedTransactionIds.Contains(line.BankFeedTransactionId));

            var result = new List<IMatchBankTransactionsWithJournalLines>();
            foreach (var bankLine in bankLines)
            {
                // The first fitting journal line in list order wins; amounts must be equal and
                // sides opposite, so a 200 credit bank line can take only a 200 debit journal
                // line.
                var journalLine = journalLines.FirstOrDefault(line => line.Amount == bankLine.Amount && line.IsCredit == !bankLine.IsCredit && isMatch(bankLine, line));
                if (journalLine != null)
                {
                    // Removing the journal line stops a later bank line from claiming it; each
                    // bank line is visited once, so neither side is paired twice.
                    journalLines.Remove(journalLine);
                    result.Add(new MatchBankTransactionsWithJournalLines
                    {
                        BankFeedTransactionId = bankLine.BankFeedTransactionId,
                        BankFeedTransactionDate = bankLine.Date,
                        JournalLineId = journalLine.JournalLineId,
                        JournalTransactionDateOccurred = journalLine.Date
                    });
                }
            }

            return result;
        }

        private static bool MeetsCondition(IBankFeedTransactionLine line, IBankFeedRuleCondition condition)
        {
            // The trimmed value is used whole for Contains and split into a word list by
            // StringUtility for the one-of criteria.
            var criteria = condition.CriteriaValue.Trim();
            var words = StringUtility.GetWordsFromCommaDelimited(criteria).ToList();
            switch ((BankFeedRuleMatchCriteria)condition.CriteriaMatch)
            {
                // Contains and the text ContainsOneOf read DescriptionDisplay, while the
                // starts-with and ends-with criteria read Description; a null text fails the
                // condition.
                case BankFeedRuleMatchCriteria.Contains:
                    return line.DescriptionDisplay != null && line.DescriptionDisplay.IndexOf(criteria, StringComparison.OrdinalIgnoreCase) >= 0;
                case BankFeedRuleMatchCriteria.StartsWithOneOf:
                    return line.Description != null && line.Description.StartsWithAny(words, StringComparison.OrdinalIgnoreCase);
                case BankFeedRuleMatchCriteria.EndssWithOneOf:
                    return line.Description != null && line.Description.EndsWithAny(words, StringComparison.OrdinalIgnoreCase);
                // This guarded case must stay above the plain ContainsOneOf, since the switch
                // takes the first case that fits. For the amount field any word that parses as a
                // decimal in the current culture and equals the amount matches: words 10 and 25.50
                // match a line of 25.50.
                case BankFeedRuleMatchCriteria.ContainsOneOf when condition.CriteriaField == (int)BankFeedRuleCriteriaField.Amount:
                    return words.Any(word => decimal.TryParse(word, out var amount) && amount == line.Amount);
                case BankFeedRuleMatchCriteria.ContainsOneOf:
                    return line.DescriptionDisplay != null && line.DescriptionDisplay.MatchAny(words, StringComparison.OrdinalIgnoreCase);
                // Any other criterion passes, so it never blocks a rule.
                default:
                    return true;
            }
        }

        private static IEnumerable<int> CardsInOpenEvents(IAdapterContext context, BusinessEventOfType eventType, int[] cardIds)
        {
            // CardId.Value cannot fail because OpenEvents keeps only events that have a card.
            return OpenEvents(context)
                .Where(businessEvent => businessEvent.EventOfType == eventType && cardIds.Contains(businessEvent.CardId.Value))
                .Select(businessEvent => businessEvent.CardId.Value)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The open events with a balance due and a card.
        /// </summary>
        private static IEnumerable<BusinessEventEntity> OpenEvents(IAdapterContext context)
        {
            // Requires open status, a non-zero balance due and a card; a negative balance due
            // still counts.
            return context.Fetch<BusinessEventEntity>()
                .Where(businessEvent => businessEvent.Status == BusinessEventStatus.Open && businessEvent.BalanceDue != 0 && businessEvent.CardId.HasValue);
        }

        /// <summary>
        /// Returns null for a null id or an id with no row, so callers can chain lookups with the
        /// ?. operator.
        /// </summary>
        private static T Find<T>(Dictionary<int, T> rows, int? id) where T : class
        {
            return id.HasValue && rows.TryGetValue(id.Value, out var row) ? row : null;
        }
    }
}

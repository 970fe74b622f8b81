using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Domain.LLBLGen.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.MatchTransactionRules
{
    /// <summary>
    /// The base class of match bank transaction rule.
    /// </summary>
    public abstract class MatchBankTransactionBaseRule
    {
        #region Properties

        /// <summary>
        /// The property to manage the open business event bank transactions.
        /// </summary>
        public List<IOpenBusinessEvent> OpenBusinessEvents { get; }

        /// <summary>
        /// The property to manage the unmatched bank transactions.
        /// </summary>
        public List<IBankFeedTransactionLine> UnmatchedBankTransactions { get; }

        /// <summary>
        /// The property to manage the matched transactions.
        /// </summary>
        protected List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchedTransactions { get; }

        /// <summary>
        /// The property to manage the configuration settings.
        /// </summary>
        protected IHuxleyConfigurationSettings HuxleyConfigurationSettings { get; }

        /// <summary>
        /// The predicate to manage condition.
        /// </summary>
        public Func<IOpenBusinessEvent, IBankFeedTransactionLine, bool> Predicate
        {
            // Set by each derived rule to decide whether an event and a transaction pair up. If it
            // is left null, GetTransactionEventsByPredicate throws when the query is enumerated.
            get;
            set;
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MatchBankTransactionBaseRule" /> class.
        /// </summary>
        /// <param name="openBusinessEvents">The open business events.</param>
        /// <param name="unmatchedBankTransactions">The unmatched bank transactions.</param>
        /// <param name="matchedTransactions">The matched transactions.</param>
        protected MatchBankTransactionBaseRule(List<IOpenBusinessEvent> openBusinessEvents, List<IBankFeedTransactionLine> unmatchedBankTransactions, List<IMatchBankTransactionWithAllocatableBusinessEvent> matchedTransactions)
        {
            // This overload leaves HuxleyConfigurationSettings null, so derived rules built with
            // it must not read the settings.
            OpenBusinessEvents = openBusinessEvents;
            UnmatchedBankTransactions = unmatchedBankTransactions;
            MatchedTransactions = matchedTransactions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatchBankTransactionBaseRule" /> class.
        /// </summary>
        /// <param name="openBusinessEvents">The open business events.</param>
        /// <param name="unmatchedBankTransactions">The unmatched bank transactions.</param>
        /// <param name="huxleyConfigurationSettings">The huxley configuration settings.</param>
        protected MatchBankTransactionBaseRule(List<IOpenBusinessEvent> openBusinessEvents, List<IBankFeedTransactionLine> unmatchedBankTransactions, IHuxleyConfigurationSettings huxleyConfigurationSettings)
            : this(openBusinessEvents, unmatchedBankTransactions, new List<IMatchBankTransactionWithAllocatableBusinessEvent>(), huxleyConfigurationSettings)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatchBankTransactionBaseRule" /> class.
        /// </summary>
        /// <param name="openBusinessEvents">The open business events.</param>
        /// <param name="unmatchedBankTransactions">The unmatched bank transactions.</param>
        /// <param name="matchedTransactions">The matched transactions.</param>
        /// <param name="huxleyConfigurationSettings">The huxley configuration settings.</param>
        protected MatchBankTransactionBaseRule(List<IOpenBusinessEvent> openBusinessEvents, List<IBankFeedTransactionLine> unmatchedBankTransactions, List<IMatchBankTransactionWithAllocatableBusinessEvent> matchedTransactions, IHuxleyConfigurationSettings huxleyConfigurationSettings)
        {
            // The lists are kept by reference, not copied. Removals made here change the caller's
            // lists, which lets one set of lists be passed through a chain of rules.
            OpenBusinessEvents = openBusinessEvents;
            UnmatchedBankTransactions = unmatchedBankTransactions;
            MatchedTransactions = matchedTransactions;
            // Settings may be null when a caller passes null.
            HuxleyConfigurationSettings = huxleyConfigurationSettings;
        }

        #endregion Constructor

        #region Functions

        /// <summary>
        /// The function to calculate allocation amount before matching the transaction with business event.
        /// </summary>
        public abstract void CalculateAmountToAllocate(List<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionWithBusinessEvents);

        /// <summary>
        /// The function to remove already matched or dishonored business event.
        /// </summary>
        public virtual void RemoveMatchedBusinessEvents()
        {
        }

        /// <summary>
        /// The function to match bank transactions with business event.
        /// </summary>
        public abstract List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchTransactionsWithBusinessEvents();

        /// <summary>
        /// The function to get transaction by events.
        /// </summary>
        public List<IMatchBankTransactionWithAllocatableBusinessEvent> GetTransactionEventsByPredicate()
        {
            // Cross join: every open event is paired with every unmatched transaction, so the cost
            // is events × transactions predicate calls (for example, 50 events and 200
            // transactions give 10,000 calls). Predicate must be set before this runs. One
            // transaction can match several events, and one event can match several transactions.
            return OpenBusinessEvents.SelectMany(businessEvent => UnmatchedBankTransactions, (businessEvent, bankTransaction) => new
            {
                businessEvent,
                bankTransaction,
            })
            .Where(a => Predicate(a.businessEvent, a.bankTransaction))
            .Select(a => new MatchBankTransactionWithAllocatableBusinessEvent
            {
                BankFeedTransactionId = a.bankTransaction.BankFeedTransactionId,
                BankFeedTransactionAmount = a.bankTransaction.Amount,
                BankFeedTransactionDescription = a.bankTransaction.Description,
                BusinessEventId = a.businessEvent.BusinessEventId,
                BusinessEventDescription = a.businessEvent.BusinessEventDescription,
                EventType = a.businessEvent.EventType,
                BalanceDue = a.businessEvent.BalanceDue,
                IsCredit = a.bankTransaction.IsCredit,
                CardId = a.businessEvent.CardId,
                TextField = "Payment; " + a.bankTransaction.Description,
                BankFeedTransactionDate = a.bankTransaction.Date
            }).ToList<IMatchBankTransactionWithAllocatableBusinessEvent>();
        }

        /// <summary>
        /// The function to execute match bank transaction with business-event rules.
        /// </summary>
        /// <returns></returns>
        public List<IMatchBankTransactionWithAllocatableBusinessEvent> Execute()
        {
            // The step to remove business event already matched or dishonoured
            RemoveMatchedBusinessEvents();
            // Match the unmatched bank transactions with the open business events
            List<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionWithBusinessEvents = MatchTransactionsWithBusinessEvents();
            // We used to rely on match event to initial BalanceDue property
            // But now we rely on match transaction with open event rule to calculate how the largest allocation amount.
            // So need to calculate before updating balance due
            CalculateAmountToAllocate(bankTransactionWithBusinessEvents);
            // Lower each matched event's balance due by the amount allocated to it
            UpdateBalanceDue(bankTransactionWithBusinessEvents);
            // Remove the matched bank transactions from the unmatched list
            RemoveMatchedBankTransaction(bankTransactionWithBusinessEvents);
            // Remove business events whose balance due is now zero
            RemoveClosedBusinessEvent();
            // This list holds only the matches made by this rule. It is never added to
            // MatchedTransactions, so merging results is left to the caller.
            return bankTransactionWithBusinessEvents;
        }

        /// <summary>
        /// The function to remove the matched bank transactions from unmatchedBankTransactions list.
        /// </summary>
        /// <param name="matchedTransactions">The parameter to hold the list of matched transactions.</param>
        public void RemoveMatchedBankTransaction(List<IMatchBankTransactionWithAllocatableBusinessEvent> matchedTransactions)
        {
            // Matching is by BankFeedTransactionId, so every line that shares an id with any match
            // is removed. A transaction is removed even if its allocated amount is less than its
            // full amount.
            UnmatchedBankTransactions.RemoveAll(unmatchedBankTransaction => matchedTransactions.Any(matchedTransaction => matchedTransaction.BankFeedTransactionId == unmatchedBankTransaction.BankFeedTransactionId));
        }

        /// <summary>
        /// The function to remove the closed bank business event from openBusinessEvents list.
        /// </summary>
        public void RemoveClosedBusinessEvent()
        {
            // Only an exact zero counts as closed. An event pushed below zero by over-allocation,
            // or left with a small remainder, stays open for later rules.
            OpenBusinessEvents.RemoveAll(openBusinessEvent => openBusinessEvent.BalanceDue == decimal.Zero);
        }

        /// <summary>
        /// The function to update BalanceDue for business event.
        /// </summary>
        /// <param name="bankTransactionWithBusinessEvents">The bank transaction with allocatable business event.</param>
        public void UpdateBalanceDue(List<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionWithBusinessEvents)
        {
            bankTransactionWithBusinessEvents.GroupBy(i => i.BusinessEventId).
            Select(g => new
            {
                BusinessEventId = g.Key,
                TotalAllocatedAmount = g.Sum(t => t.AmountToAllocate)
            }).ToList().ForEach(o =>
            {
                // Events already taken out of OpenBusinessEvents are skipped, so their allocations
                // never reduce any balance.
                var businessEvent = OpenBusinessEvents.Find(abe => abe.BusinessEventId == o.BusinessEventId);
                if (businessEvent != null)
                {
                    // Balances are lowered in place on the shared event objects, so later rules
                    // and the caller see the reduced amount. For example, a 500 balance with
                    // allocations of 300 and 200 ends at 0, and the event is then dropped by
                    // RemoveClosedBusinessEvent.
                    businessEvent.BalanceDue -= o.TotalAllocatedAmount;
                }
            });
        }

        #endregion Functions
    }
}

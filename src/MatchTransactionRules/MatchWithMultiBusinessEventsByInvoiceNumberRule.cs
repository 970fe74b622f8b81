/*
 * Matches one bank transaction to several customer invoices or supplier bills, found by invoice
 * number, whose balances add up exactly to the transaction amount. Predicate admits only events
 * whose balance is below the transaction amount. MatchTransactionsWithBusinessEvents filters
 * candidates by invoice number in the description and then by the grouping below.
 * CalculateAmountToAllocate gives each event its own balance.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.MatchTransactionRules
{
    public class MatchWithMultiBusinessEventsByInvoiceNumberRule : MatchBankTransactionBaseRule
    {
        public MatchWithMultiBusinessEventsByInvoiceNumberRule(List<IOpenBusinessEvent> openBusinessEvents,
            List<IBankFeedTransactionLine> unmatchedBankTransactions,
            IHuxleyConfigurationSettings huxleyConfigurationSettings)
            : base(openBusinessEvents,
                unmatchedBankTransactions,
                huxleyConfigurationSettings)
        {
            // The strict < here, against >= in the single-event invoice-number rule, means no pair
            // can satisfy both predicates. Each alternative is still gated by its own
            // configuration flag.
            Predicate = (businessEvent, bankTransaction) =>
                huxleyConfigurationSettings.IsMatchTransactionByInvoiceNumberAndCustomerNameRuleEnabled &&
                businessEvent.EventType == BusinessEventOfType.CustomerInvoice &&
                businessEvent.BalanceDue < bankTransaction.Amount &&
                bankTransaction.IsCredit &&
                businessEvent.DateOccurred <= bankTransaction.Date
                ||
                huxleyConfigurationSettings.IsMatchTransactionByBillNumberAndSupplierNameRuleEnabled &&
                businessEvent.EventType == BusinessEventOfType.SupplierBill &&
                businessEvent.BalanceDue < bankTransaction.Amount &&
                !bankTransaction.IsCredit &&
                businessEvent.DateOccurred <= bankTransaction.Date;
        }

        public override List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchTransactionsWithBusinessEvents()
        {
            var businessEventByDescription = GetTransactionEventsByPredicate();
            businessEventByDescription.RemoveAll(t => !MatchTransactionHelper.IsInvoiceNumberMatchedWithDescription(t.BankFeedTransactionDescription, new List<string> { t.BusinessEventDescription }));

            return MatchBankTransactionWithMultiBusinessEvents(businessEventByDescription);
        }

        public override void CalculateAmountToAllocate(List<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionWithBusinessEvents)
        {
            // Each event's full balance is allocated; the grouping has already ensured these
            // balances add up to the transaction amount.
            bankTransactionWithBusinessEvents.ForEach(multipleEvent => { multipleEvent.AmountToAllocate = multipleEvent.BalanceDue; });
        }

        public List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionWithMultiBusinessEvents(List<IMatchBankTransactionWithAllocatableBusinessEvent> events)
        {
            // Events cited by more than one transaction are dropped first. A transaction then
            // keeps its pairs only when it has at least two events whose balances sum exactly to
            // its amount. For example, 300 against events of 100 and 200 is kept, but adding a
            // third event of 50 gives 350 and drops all three.
            return events
                .GroupBy(g => g.BusinessEventId)
                .Where(g => g.Count() == 1)
                .SelectMany(g => g)
                .ToList()
                .GroupBy(g => g.BankFeedTransactionId)
                .Where(g => g.Count() > 1)
                .Where(b => b.Sum(t => t.BalanceDue) == b.First().BankFeedTransactionAmount)
                .SelectMany(g => g)
                .ToList();
        }
    }
}

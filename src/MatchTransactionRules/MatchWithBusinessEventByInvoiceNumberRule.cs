/*
 * Pairs bank feed transactions with open customer invoices or supplier bills whose description
 * carries a matching invoice number, where one event may take several transactions. The
 * constructor sets Predicate to screen candidate pairs. MatchTransactionsWithBusinessEvents drops
 * pairs that fail the invoice-number check and keeps only unambiguous ones.
 * CalculateAmountToAllocate then allocates each kept transaction in full.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.MatchTransactionRules
{
    public class MatchWithBusinessEventByInvoiceNumberRule : MatchBankTransactionBaseRule
    {
        public MatchWithBusinessEventByInvoiceNumberRule(List<IOpenBusinessEvent> openBusinessEvents,
            List<IBankFeedTransactionLine> unmatchedBankTransactions,
            IHuxleyConfigurationSettings huxleyConfigurationSettings)
            : base(openBusinessEvents,
                unmatchedBankTransactions,
                huxleyConfigurationSettings)
        {
            // Because && binds tighter than ||, this has two alternatives: a credit against a
            // customer invoice, or a debit against a supplier bill. Each alternative has its own
            // configuration flag and requires an event dated no later than the transaction and a
            // transaction no larger than the balance due.
            Predicate = (businessEvent, bankTransaction) =>
                huxleyConfigurationSettings.IsMatchTransactionByInvoiceNumberAndCustomerNameRuleEnabled &&
                businessEvent.EventType == BusinessEventOfType.CustomerInvoice &&
                businessEvent.BalanceDue >= bankTransaction.Amount &&
                bankTransaction.IsCredit &&
                businessEvent.DateOccurred <= bankTransaction.Date
                ||
                huxleyConfigurationSettings.IsMatchTransactionByBillNumberAndSupplierNameRuleEnabled &&
                businessEvent.EventType == BusinessEventOfType.SupplierBill &&
                businessEvent.BalanceDue >= bankTransaction.Amount &&
                !bankTransaction.IsCredit &&
                businessEvent.DateOccurred <= bankTransaction.Date;
        }

        public override List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchTransactionsWithBusinessEvents()
        {
            var businessEventByDescription = GetTransactionEventsByPredicate();
            businessEventByDescription.RemoveAll(t =>
                !MatchTransactionHelper.IsInvoiceNumberMatchedWithDescription(
                    t.BankFeedTransactionDescription, new List<string> { t.BusinessEventDescription }));

            return MatchBankTransactionWithBusinessEvents(businessEventByDescription);
        }

        public override void CalculateAmountToAllocate(List<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionWithBusinessEvents)
        {
            // The whole transaction amount goes to its event, because the grouping in
            // MatchBankTransactionWithBusinessEvents kept the summed amounts within that event's
            // balance due.
            bankTransactionWithBusinessEvents.ForEach(matchedTransaction => { matchedTransaction.AmountToAllocate = matchedTransaction.BankFeedTransactionAmount; });
        }

        public List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionWithBusinessEvents(List<IMatchBankTransactionWithAllocatableBusinessEvent> events)
        {
            // First drops every transaction that matched more than one event, so it never counts
            // toward any event's total. An event then keeps its pairs only if their amounts
            // together fit its balance: with BalanceDue 100, transactions of 60 and 30 are both
            // kept, while 60 and 50 (110) are both dropped.
            return events
                .GroupBy(e => e.BankFeedTransactionId)
                .Where(g => g.Count() == 1)
                .SelectMany(g => g)
                .ToList()
                .GroupBy(g => g.BusinessEventId)
                .Where(b => b.Sum(t => t.BankFeedTransactionAmount) <= b.First().BalanceDue)
                .SelectMany(m => m)
                .ToList();
        }

    }
}

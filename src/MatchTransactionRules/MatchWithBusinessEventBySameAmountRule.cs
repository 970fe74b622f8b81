/*
 * Pairs bank transactions with customer invoices or supplier bills whose balance due equals the
 * transaction amount, keeping only strict one-to-one pairs. Predicate screens the candidates, and
 * MatchTransactionsWithBusinessEvents drops any transaction or event that appears in more than one
 * candidate. CalculateAmountToAllocate allocates each remaining transaction in full.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.LiveServices.Services.BankFeeds.MatchTransactionRules
{
    public class MatchWithBusinessEventBySameAmountRule : MatchBankTransactionBaseRule
    {
        public MatchWithBusinessEventBySameAmountRule(List<IOpenBusinessEvent> openBusinessEvents,
            List<IBankFeedTransactionLine> unmatchedBankTransactions,
            List<IMatchBankTransactionWithAllocatableBusinessEvent> matchedTransactions) : base(openBusinessEvents, unmatchedBankTransactions, matchedTransactions)
        {
            // The sign depends on direction: an invoice with BalanceDue 250 matches a credit of
            // 250, and one with BalanceDue -40 matches a debit of 40. Supplier bills use the
            // opposite pairing. Unlike the invoice-number rules, no configuration flag gates this
            // predicate.
            Predicate = (businessEvent, bankTransaction) =>
                businessEvent.EventType == BusinessEventOfType.CustomerInvoice &&
                (businessEvent.BalanceDue == bankTransaction.Amount && bankTransaction.IsCredit ||
                 -businessEvent.BalanceDue == bankTransaction.Amount && !bankTransaction.IsCredit) &&
                businessEvent.DateOccurred <= bankTransaction.Date
                ||
                businessEvent.EventType == BusinessEventOfType.SupplierBill &&
                (-businessEvent.BalanceDue == bankTransaction.Amount && bankTransaction.IsCredit ||
                 businessEvent.BalanceDue == bankTransaction.Amount && !bankTransaction.IsCredit) &&
                businessEvent.DateOccurred <= bankTransaction.Date;
        }

        public override void RemoveMatchedBusinessEvents()
        {
            // Removes from OpenBusinessEvents every event whose id appears in any entry of
            // MatchedTransactions.
            OpenBusinessEvents.RemoveAll(openBusinessEvent =>
                MatchedTransactions.Any(matchedTransaction => matchedTransaction.BusinessEventId == openBusinessEvent.BusinessEventId));
        }

        public override List<IMatchBankTransactionWithAllocatableBusinessEvent> MatchTransactionsWithBusinessEvents()
        {
            var candidateMatches = GetTransactionEventsByPredicate();

            var noMultiMatchedBankTransactionIds =
                new HashSet<int>(candidateMatches.GroupBy(x => x.BankFeedTransactionId)
                    .Where(x => x.Count() == 1)
                    .Select(x => x.Key));

            var noMultiMatchedEventIds =
                new HashSet<int>(candidateMatches.GroupBy(x => x.BusinessEventId)
                    .Where(x => x.Count() == 1)
                    .Select(x => x.Key));

            // A pair survives only if its transaction and its event each occur exactly once among
            // the candidates, since amount alone cannot tell which event is meant. If T1 fits both
            // E1 and E2, both pairs are dropped.
            return candidateMatches
                .Where(x => noMultiMatchedBankTransactionIds.Contains(x.BankFeedTransactionId) &&
                            noMultiMatchedEventIds.Contains(x.BusinessEventId))
                .ToList();
        }

        public override void CalculateAmountToAllocate(List<IMatchBankTransactionWithAllocatableBusinessEvent> bankTransactionWithBusinessEvents)
        {
            // Each matched transaction is allocated in full, since its amount equals the event's
            // balance due.
            bankTransactionWithBusinessEvents.ForEach(m => { m.AmountToAllocate = m.BankFeedTransactionAmount; });
        }
    }
}

/*
 * Groups what matching offers: the bank transaction lines, their pairings with journal lines, the
 * transactions proposed from rules, and their pairings with business events that can be allocated.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.BankFeeds
{
    public interface IBankFeedMatchTransactions
    {
        IEnumerable<IBankFeedTransactionLine> BankTransactionLines { get; }
        IEnumerable<IMatchBankTransactionsWithJournalLines> MatchBankTransactionsWithJournalLines { get; }
        IEnumerable<IBankFeedMatchProposedLine> MatchBankTransactionsProposedFromRule { get; }
        IEnumerable<IMatchBankTransactionWithAllocatableBusinessEvent> MatchBankTransactionsWithAllocatableBusinessEvents { get; }
    }
}

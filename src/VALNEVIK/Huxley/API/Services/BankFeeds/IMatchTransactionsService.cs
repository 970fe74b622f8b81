/*
 * Declares the matching queries for bank feed transactions: match sets built from a filter, in
 * automatic and regular forms, proposed lines from given rules or from unmatched transactions, and
 * pairings of feed transactions with transfer events.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;

namespace VALNEVIK.Huxley.API.Services.BankFeeds
{
    public interface IMatchTransactionsService
    {
        IBankFeedMatchTransactions GetAutoMatchTransactions(IBankFeedsMatchTransactionFilter filter);
        IBankFeedMatchTransactions GetMatchTransactions(IBankFeedsMatchTransactionFilter filter);
        IEnumerable<IBankFeedMatchProposedLine> GetProposedTransactionsBasedOnRules(int accountId, int[] ruleIds);
        IEnumerable<IMatchBankFeedTransactionsWithTransferEvents> GetMatchBankFeedTransactionsWithTransferEvents(IBankFeedsMatchTransactionWithTransferEventsFilter filter);
        IEnumerable<IBankFeedMatchProposedLine> GetProposedMatchingTransactions(int accountId, IEnumerable<IBankFeedTransactionLine> unmatchedTransactions);
    }
}
